using System;
using System.Collections.Generic;
using Microsoft.Exchange.WebServices.Data;

namespace VALRABEX.Sync.Processor
{
    /// <summary>
    /// Информация о подписке на извещения через pull подписку
    /// </summary>
    public class PullSubscriptionInfo
    {
        /// <summary>
        /// Подписка
        /// </summary>
        public object Subscription { get; set; }

        /// <summary>
        /// ID подписки
        /// </summary>
        public string PullId { get; set; }

        /// <summary>
        /// Watermark
        /// </summary>
        public string Watermark { get; set; }

        /// <summary>
        /// Время последнего события
        /// </summary>
        public DateTime Timestamp { get; set; }
    }

    /// <summary>
    /// Список подписок на pull извещения
    /// </summary>
    public class PullSubscriptionList : List<PullSubscriptionInfo>
    {
    }
}
