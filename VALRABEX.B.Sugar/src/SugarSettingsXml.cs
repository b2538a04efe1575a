/*
 * A SugarSettings subclass whose constructor, Save and Load do nothing, so no settings are read or
 * written here.
 */
using VALRABEX.Common;
using log4net;
using System.Xml.Serialization;

namespace VALRABEX.B.Sugar
{
	public class SugarSettingsXml : SugarSettings
	{

        public SugarSettingsXml() { }
       
        public override void Save() { }

        public override void Load() { }

    }
}
