// Stand-in for the cabinet's controller board that sits on the serial port: it keeps the filter
// wheel, focus motor and light state, answers position queries, and speaks the same one-line text
// protocol the program sends over the port. The camera stand-in reads from it how long each light
// was on during an exposure.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Prinetix.CameraLib
{
    public class ControllerBoard
    {
        private const int FilterSlots = 6;
        public const int FocusMaxPosition = 200;
        public const int WhiteLEDPosition = 3;
        /// <summary>Light key of the white LED's flashes (LED command), apart from its steady light.</summary>
        public const int WhiteLEDFlash = -WhiteLEDPosition;

        private readonly object _Lock = new object();
        private int _FilterPosition = 1;
        private int _FocusPosition = FocusMaxPosition / 2;
        // Per light position, the on intervals as UTC ticks; an open interval ends at long.MaxValue.
        private readonly Dictionary<int, List<long[]>> _LightIntervals = new Dictionary<int, List<long[]>>();

        public int FilterPosition { get { lock (_Lock) return _FilterPosition; } }
        public int FocusPosition { get { lock (_Lock) return _FocusPosition; } }

        public bool IsLightOn(int position)
        {
            return LightOnSeconds(position, DateTime.UtcNow, DateTime.UtcNow.AddTicks(1)) > 0;
        }

        /// <summary>
        /// Seconds the light at this position was on between two UTC times.
        /// </summary>
        public double LightOnSeconds(int position, DateTime fromUtc, DateTime toUtc)
        {
            lock (_Lock)
            {
                List<long[]> list;
                if (!_LightIntervals.TryGetValue(position, out list))
                    return 0;
                long total = 0;
                foreach (long[] iv in list)
                {
                    long s = Math.Max(iv[0], fromUtc.Ticks);
                    long e = Math.Min(iv[1], toUtc.Ticks);
                    if (e > s)
                        total += e - s;
                }
                return total / (double)TimeSpan.TicksPerSecond;
            }
        }

        /// <summary>
        /// Handles one command line and returns the reply line: "OK", a value, or "ERR".
        /// </summary>
        public string Send(string line)
        {
            string[] p = (line ?? "").Trim().ToUpperInvariant().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (p.Length == 0)
                return "ERR";
            int arg = 0, arg2 = 0;
            bool hasArg = p.Length > 1 && int.TryParse(p[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out arg);
            bool hasArg2 = p.Length > 2 && int.TryParse(p[2], NumberStyles.Integer, CultureInfo.InvariantCulture, out arg2);
            lock (_Lock)
            {
                switch (p[0])
                {
                    case "ID?": return "GELMAN CONTROLLER 1.0";
                    case "FW?": return _FilterPosition.ToString(CultureInfo.InvariantCulture);
                    case "FW":
                        if (!hasArg || arg < 1 || arg > FilterSlots) return "ERR";
                        _FilterPosition = arg;
                        return "OK";
                    case "FWHOME": _FilterPosition = 0; return "OK";
                    case "FWCW": _FilterPosition = _FilterPosition % FilterSlots + 1; return "OK";
                    case "FWCCW": _FilterPosition = _FilterPosition <= 1 ? FilterSlots : _FilterPosition - 1; return "OK";
                    case "AP":
                        if (!hasArg || arg < 0) return "ERR";
                        return "OK";
                    case "FOCUS?": return _FocusPosition.ToString(CultureInfo.InvariantCulture);
                    case "FOCUSMAX?": return FocusMaxPosition.ToString(CultureInfo.InvariantCulture);
                    case "FOCUSCW":
                    case "FOCUSCCW":
                        if (!hasArg || arg < 0) return "ERR";
                        int target = p[0] == "FOCUSCW" ? _FocusPosition + arg : _FocusPosition - arg;
                        _FocusPosition = Math.Max(0, Math.Min(FocusMaxPosition, target));
                        return "OK";
                    case "LIGHT":
                        if (!hasArg || !hasArg2) return "ERR";
                        SwitchLight(arg, arg2 != 0, DateTime.UtcNow.Ticks);
                        return "OK";
                    case "LIGHTSOFF":
                        foreach (int pos in new List<int>(_LightIntervals.Keys))
                            SwitchLight(pos, false, DateTime.UtcNow.Ticks);
                        return "OK";
                    case "LED":
                        if (!hasArg || arg < 0) return "ERR";
                        long now = DateTime.UtcNow.Ticks;
                        AddInterval(WhiteLEDFlash, now, now + arg * TimeSpan.TicksPerMillisecond);
                        return "OK";
                    case "FAN":
                        if (!hasArg) return "ERR";
                        return "OK";
                }
            }
            return "ERR";
        }

        private void SwitchLight(int position, bool on, long now)
        {
            List<long[]> list;
            _LightIntervals.TryGetValue(position, out list);
            long[] last = (list != null && list.Count > 0) ? list[list.Count - 1] : null;
            bool isOn = last != null && last[1] == long.MaxValue;
            if (on && !isOn)
                AddInterval(position, now, long.MaxValue);
            else if (!on && isOn)
                last[1] = now;
        }

        private void AddInterval(int position, long start, long end)
        {
            List<long[]> list;
            if (!_LightIntervals.TryGetValue(position, out list))
                _LightIntervals[position] = list = new List<long[]>();
            // Intervals that ended more than ten minutes ago can no longer overlap an exposure.
            list.RemoveAll(iv => iv[1] < start - TimeSpan.TicksPerMinute * 10);
            list.Add(new[] { start, end });
        }
    }
}
