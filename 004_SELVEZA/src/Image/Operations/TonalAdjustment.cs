/*
 * Extends the tonal settings of TonalConfig with its own auto-levels setting and a negative-change
 * flag. Set and the copy constructor build a fresh AutoLevelsAdjustment from the given one's
 * values, so later changes to the source do not reach this object, while the AutoLevelAdjustment
 * setter keeps the reference it is given. The auto-levels white level is stored as an upper
 * fraction, but AutoWhite, SetAutoLevels and GetAutoLevels read and write it as the share above
 * that level. Inverting the intensity range flips both the auto levels and the base levels.
 */
using System;

namespace SELVEZA.Image.Operations
{
    public class TonalAdjustment : TonalConfig
    {
        private bool _bNegativeChange;
        /// <summary>
        /// This initializer runs before the TonalConfig constructor body, so when that constructor
        /// calls the overridden DefaultInit, this object already exists.
        /// </summary>
        private AutoLevelsAdjustment _autoLevelsAdjustment = 
            new AutoLevelsAdjustment();

        public TonalAdjustment()
        {
            DefaultInit();
        }

        public TonalAdjustment(TonalConfig config, AutoLevelsAdjustment adjust,
            bool negChange)
        {
            Set(config, adjust, negChange);
        }

        public TonalAdjustment(TonalAdjustment config) : base(config)
        {
            AutoLevelAdjustment = new AutoLevelsAdjustment(
                config._autoLevelsAdjustment.Black,
                config._autoLevelsAdjustment.White,
                config._autoLevelsAdjustment.AutoLevelMode,
                config._autoLevelsAdjustment.Enabled);
            NegativeChange = config._bNegativeChange;
        }

        #region Attributes
        public AutoLevelsAdjustment AutoLevelAdjustment
        {
        get { return _autoLevelsAdjustment; }
            set{ _autoLevelsAdjustment = value;}
        }

        public bool NegativeChange
        {
            get{ return _bNegativeChange;}
            set{ _bNegativeChange = value;}
        }

        public AutoLevelsAdjustment.AutoLevelsMode AutoLevelMode
        {
            get { return _autoLevelsAdjustment.AutoLevelMode; }
            set { _autoLevelsAdjustment.AutoLevelMode = value; }
        }

        public bool AutoLevelEnabled
        {
            get { return _autoLevelsAdjustment.Enabled; }
            set { _autoLevelsAdjustment.Enabled = value; }
        }     

        public double AutoBlack
        {
            get { return _autoLevelsAdjustment.Black; }
        }

        /// <summary>
        /// Gives the share above the white level, so the default 0.996 reads as about 0.004.
        /// </summary>
        public double AutoWhite
        {
            get { return 1.0f - _autoLevelsAdjustment.White; }
        }
        #endregion

        #region Methods Set
        public override void DefaultInit()
        {
            base.DefaultInit();
            _autoLevelsAdjustment.DefaultInit();
            _bNegativeChange = false;
        }

        public virtual void Set(TonalConfig config, AutoLevelsAdjustment adjust)
        {
            Set(config, adjust, false);
        }

        public virtual void Set(TonalConfig config, 
            AutoLevelsAdjustment adjust, bool negChange)
        {
            Copy(config);
            AutoLevelAdjustment = new AutoLevelsAdjustment(
                adjust.Black,
                adjust.White,
                adjust.AutoLevelMode,
                adjust.Enabled);
            NegativeChange = negChange;
        }

        /// <summary>
        /// The white argument is the share above the white level, so SetAutoLevels(0.01, 0.02)
        /// stores levels 0.01 and about 0.98, both clamped by SetLevels.
        /// </summary>
        public void SetAutoLevels(double black, double white)
        {
            _autoLevelsAdjustment.SetLevels(black, 1.0f - white);
        }

        /// <summary>
        /// Reverses the conversion in SetAutoLevels, so a stored white level of 0.98 comes back as
        /// about 0.02.
        /// </summary>
        public void GetAutoLevels(out double black, out double white)
        {
            black = _autoLevelsAdjustment.Black;
            white = 1.0f - _autoLevelsAdjustment.White;
        }

        #endregion

        #region Image Manipulation

        /// <summary>
        /// The auto levels are mirrored first, then the base levels are mirrored and Negative is
        /// toggled; NegativeChange is not altered.
        /// </summary>
        public override void InvertIntensityRange()
        {
            _autoLevelsAdjustment.InvertIntensityRange();
            base.InvertIntensityRange();
        }

        #endregion

        /// <summary>
        /// With auto levels on, the base black and white levels are not compared, only
        /// DeviceCorrected, Gamma and Negative. With auto levels off, all base fields are compared
        /// and the auto mode and levels are ignored.
        /// </summary>
        public override bool Equals(object obj)
        {
            TonalAdjustment compare = (TonalAdjustment)obj;

            // check levels
            if (_autoLevelsAdjustment.Enabled != compare._autoLevelsAdjustment.Enabled)
                return false;
            if (_bNegativeChange != compare._bNegativeChange)
                return false;

            if (_autoLevelsAdjustment.Enabled)
            {
                if (_autoLevelsAdjustment.AutoLevelMode 
                    != compare._autoLevelsAdjustment.AutoLevelMode)
                    return false;
                if (_autoLevelsAdjustment.Black 
                    != compare._autoLevelsAdjustment.Black)
                    return false;
                if (_autoLevelsAdjustment.White 
                    != compare._autoLevelsAdjustment.White)
                    return false;
                if (base.DeviceCorrected != compare.DeviceCorrected)
                    return false;
                if (base.Gamma != compare.Gamma)
                    return false;
                if (base.Negative != compare.Negative)
                    return false;
            }
            else if(!base.Equals(compare))
                return false;

            return true;
        }

        /// <summary>
        /// Both branches of Equals compare DeviceCorrected, Gamma and Negative, which are the only
        /// fields the base hash uses, so equal objects give equal hashes.
        /// </summary>
        public override int GetHashCode()
        {
            return base.GetHashCode ();
        }

        /// <summary>
        /// Name of this adjustment type
        /// </summary>
        public static string Name
        {
            get { return "TonalAdjustment"; }
        }
    }
}
