using System;

namespace Prinetix.LevelsLogic
{
    /// <summary>
    /// Levels remap of 8-bit samples: BlackPoint and below become 0, WhitePoint and above 255, and
    /// the range between is stretched through Gamma (above 1 brightens the mid-tones). The defaults
    /// (0, 255, 1.0) leave every value unchanged.
    /// </summary>
    public class HistoRemap
    {
        public HistoRemap()
        {
            this.BlackPoint = 0;
            this.WhitePoint = 255;
            this.Gamma = 1.0;
        }

        public int BlackPoint { get; set; }

        public int WhitePoint { get; set; }

        public double Gamma { get; set; }

        /// <summary>
        /// Writes the remapped value of each byte of orig into mod at the same index; mod must be
        /// at least as long as orig.
        /// </summary>
        public void RemapImageArray(byte[] orig, byte[] mod)
        {
            byte[] table = this.BuildTable();
            for (int i = 0; i < orig.Length; i++)
            {
                mod[i] = table[orig[i]];
            }
        }

        private byte[] BuildTable()
        {
            byte[] table = new byte[256];
            // A white point at or below the black point gives a hard threshold at the black point.
            double range = Math.Max(1, this.WhitePoint - this.BlackPoint);
            for (int v = 0; v < 256; v++)
            {
                double level = Math.Min(1.0, Math.Max(0.0, (v - this.BlackPoint) / range));
                table[v] = (byte)Math.Round(255.0 * Math.Pow(level, 1.0 / this.Gamma));
            }
            return table;
        }
    }
}
