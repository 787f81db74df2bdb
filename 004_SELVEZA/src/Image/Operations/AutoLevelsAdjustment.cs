/*
 * Holds an auto-levels setting: an enabled flag, a mode, and a pair of black and white fractions
 * kept in 0..1 with black never above white. The three constructors that take levels all go
 * through Set, which stores the mode and flag and then clamps the levels in SetLevels. The
 * parameterless constructor uses DefaultInit instead. InvertIntensityRange mirrors the levels
 * around 1 and swaps the White and Black modes, and Equals and GetHashCode use all four fields.
 */
namespace SELVEZA.Image.Operations
{
    public class AutoLevelsAdjustment
    {
        public enum AutoLevelsMode
        {
            BlackWhite = 1,
            White = 2,
            Black = 3,
            ModeLimit = 4
        }

        // default auto levels, black = 0.4%, white = 99.6%
        public const double constAutoBlack = 0.004;
        public const double constAutoWhite = 0.996;

        private bool _bEnabled;
        private AutoLevelsMode _autoLevelsMode;
        private double _dAutoBlackLevel;
        private double _dAutoWhiteLevel;

        public AutoLevelsAdjustment()
        {
            DefaultInit();
        }

        public AutoLevelsAdjustment(double black, double white)
        {
            Set(black, white, AutoLevelsMode.BlackWhite, true);
        }

        public AutoLevelsAdjustment(double black, double white, AutoLevelsMode mode)
        {
            Set(black, white, mode, true);
        }

        public AutoLevelsAdjustment(double black, double white, AutoLevelsMode mode, bool enabled)
        {
            Set(black, white, mode, enabled);
        }

        /// <summary>
        /// The two-level constructor picks BlackWhite mode, but the defaults select White mode with
        /// the 0.004 and 0.996 levels.
        /// </summary>
        public void DefaultInit()
        {
            _bEnabled = true;
            _autoLevelsMode = AutoLevelsMode.White;
            _dAutoBlackLevel = constAutoBlack;
            _dAutoWhiteLevel = constAutoWhite;
        }

        /// <summary>
        /// Mirrors each level around 1 and swaps them, so black 0.01 and white 0.9 become black 0.1
        /// and white 0.99; the default 0.004 and 0.996 pair maps onto itself. BlackWhite mode is
        /// left as it is.
        /// </summary>
        public void InvertIntensityRange()
        {
            // swap the levels
            double dBlack = _dAutoBlackLevel;
            _dAutoBlackLevel = 1.0f - _dAutoWhiteLevel;
            _dAutoWhiteLevel = 1.0f - dBlack;

            // change the mode too, white mode becomes black mode and vice versa
            if (_autoLevelsMode == AutoLevelsMode.White)
                _autoLevelsMode = AutoLevelsMode.Black;
            else if(_autoLevelsMode == AutoLevelsMode.Black)
                _autoLevelsMode = AutoLevelsMode.White;
        }

        /// <summary>
        /// The mode and flag are stored without checks; only the levels are clamped.
        /// </summary>
        public void Set(double black, double white, AutoLevelsMode mode, bool enabled)
        {
            AutoLevelMode = mode;
            Enabled = enabled;
            SetLevels(black, white);
        }

        public void GetLevels(out double black, out double white)
        {
            black = _dAutoBlackLevel;
            white = _dAutoWhiteLevel;
        }

        /// <summary>
        /// Each level is clamped to 0..1, and then black is lowered to white if it is above it; for
        /// example, 1.2 and 0.5 give black 1, then black 0.5 and white 0.5.
        /// </summary>
        public void SetLevels(double black, double white)
        {
            if (black < 0) black = 0;
            else if (black > 1) black = 1;

            if (white < 0) white = 0;
            else if (white > 1) white = 1;

            if (black > white) black = white;

            _dAutoBlackLevel = black;
            _dAutoWhiteLevel = white;
        }

        #region Attributes
        public AutoLevelsMode AutoLevelMode
        {
            get { return _autoLevelsMode; }
            set { _autoLevelsMode = value; }
        }

        public bool Enabled
        {
            get { return _bEnabled; }
            set { _bEnabled = value; }
        }

        public double Black
        {
            get { return _dAutoBlackLevel; }
        }

        public double White
        {
            get { return _dAutoWhiteLevel; }
        }

        #endregion

        /// <summary>
        /// Two settings are equal only when the flag, the mode and both levels match exactly; a
        /// null or another type gives false.
        /// </summary>
        public override bool Equals(object obj)
        {
            AutoLevelsAdjustment compare = obj as AutoLevelsAdjustment;
            if (compare == null)
                return false;

            // check levels
            if (_bEnabled != compare._bEnabled)
                return false;
            if (_autoLevelsMode != compare._autoLevelsMode)
                return false;
            if (_dAutoBlackLevel != compare._dAutoBlackLevel)
                return false;
            if (_dAutoWhiteLevel != compare._dAutoWhiteLevel)
                return false;

            return true;
        }

        public override int GetHashCode()
        {
            return _bEnabled.GetHashCode() ^ _autoLevelsMode.GetHashCode()
                ^ _dAutoBlackLevel.GetHashCode() ^ _dAutoWhiteLevel.GetHashCode();
        }
    }
}
