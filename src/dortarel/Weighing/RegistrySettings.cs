using lordetra.Data;

namespace dortarel.Weighing
{
    /// <summary>
    /// The weighing scale's local settings. The scale model is the setting WeMachType that
    /// FeatureManager.isWeighingEnabled reads; the others sit beside it under the WeMach prefix.
    /// </summary>
    public static class RegistrySettings
    {
        /// <summary>
        /// The scale model number (0 Mettler Toledo ... 13); 0 when not set.
        /// </summary>
        public static int getTerazi()
        {
            return DataService.getLocalSettings().getIntValue("WeMachType", 0);
        }

        /// <summary>
        /// The serial port of the scale, for example COM1; empty when not set.
        /// </summary>
        public static string getPortName()
        {
            return DataService.getLocalSettings().getValue("WeMachPort", "");
        }

        /// <summary>
        /// The scale's IP address, used when getIPAdresiKullan is 1.
        /// </summary>
        public static string getIPAdres()
        {
            return DataService.getLocalSettings().getValue("WeMachIPAdres", "");
        }

        /// <summary>
        /// 1: the scale is read over TCP at getIPAdres, 0: over the serial port.
        /// </summary>
        public static int getIPAdresiKullan()
        {
            return DataService.getLocalSettings().getIntValue("WeMachIPAdresiKullan", 0);
        }

        /// <summary>
        /// 1: a tare command is sent when the weighing starts.
        /// </summary>
        public static int getOtomatikDara()
        {
            return DataService.getLocalSettings().getIntValue("WeMachOtomatikDara", 0);
        }
    }
}
