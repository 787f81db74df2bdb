/*
 * Bundles an original RGB byte buffer, a modified one and a HistoRemap into a single settable
 * object.
 */
using System.Runtime.Serialization.Json;
using Microsoft.Win32;

namespace Prinetix.GelMan.UI
{
    public class RemapImageArgs
    {
        public byte[] OrigRgb { get; set; }
        public byte[] ModRgb { get; set; }
        public Prinetix.LevelsLogic.HistoRemap Remap { get; set; }

        /// <summary>
        /// Stores the array references as given, so later writes to either buffer show through
        /// OrigRgb or ModRgb.
        /// </summary>
        public RemapImageArgs(byte[] orig, byte[] mod, Prinetix.LevelsLogic.HistoRemap hr)
        {
            this.OrigRgb = orig;
            this.ModRgb = mod;
            this.Remap = hr;
        }
    }
}
