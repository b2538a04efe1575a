/*
 * A FIFO queue of Notification items, marked Serializable for runtime serializers.
 */
using System;
using System.Collections.Generic;

namespace VALRABEX.Sync {
  [Serializable]
  public class NotificationQueue : Queue<Notification> {
  }
}
