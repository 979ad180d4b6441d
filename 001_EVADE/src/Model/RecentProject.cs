using System;

namespace EVADE.Model
{
    /// <summary>
    /// A project file the user opened or saved, and when.
    /// </summary>
    public class RecentProject
    {
        public string Location { get; set; }
        public DateTime LastOpened { get; set; }
    }
}
