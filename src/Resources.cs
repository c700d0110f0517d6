namespace ValteMex.Orion.Core.Strings
{
    /// <summary>
    /// The user interface strings of the program.
    /// </summary>
    static class Resources
    {
        public static string Winforms_UI_Font
        {
            get { return "Microsoft Sans Serif"; }
        }

        public static string DIAGNCODE_VB1_3
        {
            get { return "Gathering Diagnostics Information..."; }
        }

        public static string DIAGNCODE_VB1_4
        {
            get { return "Gathering system information"; }
        }

        /// <summary>
        /// {0} is the name of the event log.
        /// </summary>
        public static string DIAGNCODE_VB1_5
        {
            get { return "Exporting the {0} event log"; }
        }
    }
}
