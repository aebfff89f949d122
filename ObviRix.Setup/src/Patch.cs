using System;
using System.Collections.Generic;

namespace ObviRix.Setup
{
    /// <summary>
    /// A course patch as the portal lists it ("outline|guid|version" = description); one patch can
    /// apply to several outline files.
    /// </summary>
    public class Patch
    {
        private readonly List<string> Outlines = new List<string>();

        public Patch(string outlineFile, Guid patchGuid, uint version, string description)
        {
            Outlines.Add(outlineFile);
            PatchGuid = patchGuid;
            Description = description ?? "";
        }

        public Guid PatchGuid { get; private set; }
        public string Description { get; private set; }

        public IEnumerable<string> OutlineFiles
        {
            get { return Outlines; }
        }

        public void AddOutline(string outlineFile)
        {
            if (!Outlines.Contains(outlineFile))
                Outlines.Add(outlineFile);
        }
    }
}
