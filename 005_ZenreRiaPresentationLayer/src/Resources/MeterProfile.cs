namespace ZenreRia.PresentationLayer.Resources
{
    /// <summary>
    /// The command document that reads a meter load profile.
    /// </summary>
    internal static class MeterProfile
    {
        /// <summary>
        /// An empty configuration, to which the read is added.
        /// </summary>
        internal const string XmlInitial = "<?xml version=\"1.0\" encoding=\"utf-8\"?><configuration></configuration>";

        /// <summary>
        /// The read-meter-load-profile class; {0} is the meter address, {1} and {2} the start and end of the profile.
        /// </summary>
        internal const string XmlTemplate = "<class command=\"read-meter-load-profile\"><property name=\"Address\">{0}</property>"
            + "<property name=\"From\">{1}</property><property name=\"To\">{2}</property></class>";
    }
}
