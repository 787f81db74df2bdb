/*
 * Holds a tonal setting made of black and white levels in 0..1, a gamma value, a negative flag and
 * a device-corrected flag, and inherits a keyed property store from PrivateProfile. The
 * constructors either reset to the defaults, copy another config's five fields, or pass through
 * the five-argument Set, which the shorter Set overloads also reach. Level writes clamp to 0..1
 * and keep black at or below white. InvertIntensityRange mirrors both levels and toggles the
 * negative flag, and SetNegative and SetPositive call it only when the state must change.
 */
using SELVEZA.SharedLibrary.Storage;

namespace SELVEZA.Image.Operations
{
    public class TonalConfig : PrivateProfile
    {
        /// <summary>
        /// This is the upper bound for Gamma; the lower bound is the literal 0.05 in its setter.
        /// </summary>
        public const double constGammaAdjust 
            = 20.0f;        

        private bool _bDeviceCorrected;
        private bool _bNegative;
        private double _dBlackLevel, _dWhiteLevel;
        private double _dGammaAdjust;

        public TonalConfig()
        {
            DefaultInit(); 
        }

        /// <summary>
        /// Only the five tonal fields are copied; the property table inherited from PrivateProfile
        /// starts empty.
        /// </summary>
        public TonalConfig(TonalConfig theConfig)
        {
            Copy(theConfig);
        }

        public TonalConfig(double black, double white, 
            double gamma, bool negative, bool corrected)
        {
            Set(black, white, gamma, negative, corrected);
        }

        public TonalConfig(double black, 
            double white, double gamma, bool negative) 
        {
            Set(black, white, gamma, negative, false);
        }

        public TonalConfig(double black, double white, double gamma)
        {
            Set(black, white, gamma, false, false);
        }

        protected void Copy(TonalConfig theConfig)
        {
            _bDeviceCorrected = theConfig._bDeviceCorrected;
            _bNegative = theConfig._bNegative;
            _dBlackLevel = theConfig._dBlackLevel;
            _dWhiteLevel = theConfig._dWhiteLevel;
            _dGammaAdjust = theConfig._dGammaAdjust;
        }

        public bool DeviceCorrected
        {
            get { return _bDeviceCorrected; } 
            set {_bDeviceCorrected = value;}
        }

        public bool Negative
        {
            get { return _bNegative; } 
            set { _bNegative = value;}
        }

        /// <summary>
        /// Raising black above white drags white up with it: with white at 0.3, setting Black to
        /// 0.6 makes both 0.6.
        /// </summary>
        public double Black
        {
            get{ return _dBlackLevel;} 
            set
            {
                if(value < 0) value = 0.0f;
                else if (value > 1) value = 1.0f;
                if (value > _dWhiteLevel) _dWhiteLevel = value;
                _dBlackLevel = value;
            }
        }

        /// <summary>
        /// Lowering white below black drags black down with it, the mirror of the Black setter.
        /// </summary>
        public double White
        {
            get { return _dWhiteLevel; } 
            set
            {
                if(value < 0) value = 0.0f;
                else if (value > 1) value = 1.0f;
                if (_dBlackLevel > value) _dBlackLevel = value;
                _dWhiteLevel = value;
            }
        }

        /// <summary>
        /// Clamped to 0.05..20, so 0 becomes 0.05 and 50 becomes 20.
        /// </summary>
        public double Gamma
        {
            get{ return _dGammaAdjust;} 
            set
            {
                if (value < 0.05) value = 0.05;
                else if (value > TonalConfig.constGammaAdjust) 
                    value = TonalConfig.constGammaAdjust;
                _dGammaAdjust = value;
            }
        }

        public virtual void DefaultInit()
        {
            _bDeviceCorrected  = false;
            _dBlackLevel = 0.0f;
            _dWhiteLevel = 1.0f;
            _dGammaAdjust = 1.0f;
            _bNegative = false;
        }

        public virtual void Set(double black, double white, double gamma,
            bool negative, bool corrected)
        {
            SetBlackWhite(black, white);
            Gamma = gamma;
            Negative = negative;
            DeviceCorrected = corrected;
        }

        public virtual void Set(double black, double white, double gamma)
        {
            Set(black, white, gamma, false);
        }

        public virtual void Set(double black, double white, double gamma,
            bool negative)
        {
            Set(black, white, gamma, negative, false);
        }

        /// <summary>
        /// Inverts only when the setting is not already negative, so repeated calls leave the
        /// levels alone.
        /// </summary>
        public void SetNegative()
        {
            if (!_bNegative)
                InvertIntensityRange();
        }

        /// <summary>
        /// Inverts only when the setting is currently negative.
        /// </summary>
        public void SetPositive()
        {
            if (_bNegative)
                InvertIntensityRange();
        }

        /// <summary>
        /// Black 0.1 and white 0.7 become black 0.3 and white 0.9; applying it twice restores both
        /// the levels and the flag.
        /// </summary>
        public virtual void InvertIntensityRange()
        {
            // swap the levels
            double   dBlack = _dBlackLevel;
            _dBlackLevel = 1.0f - _dWhiteLevel;
            _dWhiteLevel = 1.0f - dBlack;

            _bNegative = !_bNegative;
        }

        public void GetBlackWhite(out double black, 
            out double white)
        {
            black = _dBlackLevel;
            white = _dWhiteLevel;
        }

        /// <summary>
        /// Unlike the Black and White setters, this resolves an inverted pair by lowering black:
        /// 0.8 and 0.2 give both levels 0.2.
        /// </summary>
        public void SetBlackWhite(double black, double white)
        {
            if (black < 0) black = 0.0f;
            else if (black > 1) black = 1.0f;

            if (white < 0) white = 0.0f;
            else if (white > 1) white = 1.0f;

            if (black > white) black = white;

            _dBlackLevel = black;
            _dWhiteLevel = white;
        }

        /// <summary>
        /// All five fields must match exactly; the inherited property table is not compared.
        /// </summary>
        public override bool Equals(object obj)
        {
            TonalConfig compare = (TonalConfig)obj;

            // Check levels
            if(_bDeviceCorrected  != compare._bDeviceCorrected)
                return false;
            if(_dBlackLevel != compare._dBlackLevel)
                return false;
            if(_dWhiteLevel != compare._dWhiteLevel)
                return false;
            if(_dGammaAdjust != compare._dGammaAdjust)
                return false;
            if(_bNegative != compare._bNegative)
                return false;

            return true;
        }

        public override int GetHashCode()
        {
            // Black and white are left out: TonalAdjustment's Equals skips them under auto levels.
            return _bDeviceCorrected.GetHashCode() ^ _dGammaAdjust.GetHashCode() ^ _bNegative.GetHashCode();
        }

        /// <summary>
        /// Name of this configuration type
        /// </summary>
        public static string Name
        {
            get { return "TonalConfig"; }
        }
    }
}
