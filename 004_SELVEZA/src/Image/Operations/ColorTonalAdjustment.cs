using System;
using System.Drawing;


namespace SELVEZA.Image.Operations
{
	/// <summary>
	/// Tonal adjustment with an overall tonal adjustment.
	/// </summary>
	/// <remarks>Can be used for individual channels aswell as the overall tonal config</remarks>
	public class ColorTonalAdjustment : TonalAdjustment
	{
        /// <summary>
        ///     Spetify the overall or individual channels
        /// </summary>
        public enum Channels
        {
            /// <summary>
            ///     Overall cahnnel, set channel to this value for setting overall adjustment
            /// </summary>
            ImageChannelOverall = -1,
            /// <summary>
            ///     Overall cahnnel, set channel to this value for setting overall adjustment
            /// </summary>
            ImageChannelGray = -1,
            /// <summary>
            ///     Blue channel, set channel to this value for setting the blue channel adjustment
            /// </summary>
            ImageChannelBlue = 0,
            /// <summary>
            ///     Green channel, set channel to this value for setting the green channel adjustment
            /// </summary>
            ImageChannelGreen = 1,
            /// <summary>
            ///     Red channel, set channel to this value for setting the red channel adjustment
            /// </summary>
            ImageChannelRed = 2,
            /// <summary>
            ///     Max. number of image channels
            /// </summary>
            ImageChannelMaxCount = 3,
            /// <summary>
            ///     Same as ImageChannelMaxCount, Number of image channels
            /// </summary>
            ImageChannelAll = 3,

            /// <summary>
            ///     Overall cahnnel, set channel to this value for setting overall adjustment
            /// </summary>
            DisplayChannelOverall = -1,
            /// <summary>
            ///     Overall cahnnel, set channel to this value for setting overall adjustment
            /// </summary>
            DisplayChannelGray = -1,
            /// <summary>
            ///     Blue channel, set channel to this value for setting the blue channel adjustment
            /// </summary>
            DisplayChannelBlue = 0,
            /// <summary>
            ///     Green channel, set channel to this value for setting the green channel adjustment
            /// </summary>
            DisplayChannelGreen = 1,
            /// <summary>
            ///     Red channel, set channel to this value for setting the red channel adjustment
            /// </summary>
            DisplayChannelRed = 2
        }

        /// <summary>
        ///     Internal flag to enable/disable overall adjustments
        /// </summary>
        private bool _bOverallChangeDistributed;
        /// <summary>
        ///     Tonal adjustment of the collor channels.
        /// </summary>
        private TonalAdjustment[] _arrChannels = new TonalAdjustment[(int)Channels.ImageChannelMaxCount];

        public ColorTonalAdjustment()
		{
			DefaultInit();
		}

		/// <summary>
		///	Copy constructor.
		/// </summary>
		/// <param name="adjust">ColorTonalAdjustment source.</param>
		public ColorTonalAdjustment(ColorTonalAdjustment adjust) : base(adjust)
		{
			// Each channel is rebuilt through the TonalAdjustment copy constructor, so this
			// instance never shares channel objects with the source.
			_bOverallChangeDistributed = adjust._bOverallChangeDistributed;

			// Only indices 0..2 (blue, green, red) are stored; the overall value lives in the base
			// class.
			for(short i = 0; i < (int)Channels.ImageChannelMaxCount; i++)
			{
				TonalAdjustment newAdjust = adjust._arrChannels[i];
				_arrChannels[i] = new TonalAdjustment(newAdjust, newAdjust.AutoLevelAdjustment, newAdjust.NegativeChange);
			}
		}

        /// <summary>
        ///     Property overall chancel enabled
        /// </summary>
		public bool OverallChangeDistributed
		{
			get => _bOverallChangeDistributed;
            set => _bOverallChangeDistributed = value;
		}

        /// <summary>
        ///     Inverts the intensity range of all channels if overall changes are distributed
        /// </summary>
		protected void DistributeReversal()
		{
			// When changes are not distributed, an overall change touches only the base values and
			// each channel keeps its own settings.
			if(!OverallChangeDistributed)
				return;

			for(short i = 0; i < (int)Channels.ImageChannelMaxCount; i++)
				_arrChannels[i].InvertIntensityRange();
		}

        /// <summary>
        ///     Passes the black and white levels to all channels if overall changes are distributed
        /// </summary>
		protected void DistributeBlackWhite(double black, double white)
		{
			// Called before the base black and white are updated, so base.Black and base.White
			// still hold the old overall values here.
			if(!OverallChangeDistributed)
				return;

			double newWhite, newBlack;
			for(short i = 0; i < (int)Channels.ImageChannelMaxCount; i++)
			{
				// The locals are filled crosswise: newWhite carries the black level and newBlack
				// the white level, matching the argument order of SetBlackWhite below.
				newWhite = black;
				newBlack = white;
				// A channel keeps its own black if it was raised above the old overall black and
				// is above the new one. Example: channel 0.2, old overall 0.1, new 0.15 gives 0.2.
				if(_arrChannels[i].Black > base.Black && _arrChannels[i].Black > newWhite)
					newWhite = _arrChannels[i].Black;
				if(_arrChannels[i].White < base.White && _arrChannels[i].White < newBlack)
					newBlack = _arrChannels[i].White;

				// These clamps keep the black level no higher than the new white and the white
				// level no lower than the new black.
				if(black > newBlack)
					newBlack = black;
				if(white < newWhite)
					newWhite = white;

				_arrChannels[i].SetBlackWhite(newWhite, newBlack);
			}
		}

        /// <summary>
        ///     Scales the gamma of all channels if overall changes are distributed
        /// </summary>
		protected void DistributeGamma(double gamma)
		{
			// Must run before base.Gamma is replaced, because the ratio uses the old overall
			// gamma. Example: channel 1.2, overall going from 1.0 to 2.0, gives 2.4. An old
			// overall gamma of zero makes the ratio infinite.
			if(!OverallChangeDistributed)
				return;

			for(short i = 0; i < (int)Channels.ImageChannelMaxCount; i++)
				_arrChannels[i].Gamma *= (gamma / base.Gamma);
		}

        /// <summary>
        ///     Passes a tonal configuration to all channels if overall changes are distributed
        /// </summary>
		protected void DistributeConfig(TonalConfig config)
		{
			if(!OverallChangeDistributed)
				return;

			// The channels are inverted only when the negative flag actually changes. The
			// comparison uses the base flag before the caller's base.Set overwrites it.
			if(base.Negative != config.Negative)
				DistributeReversal();
			DistributeBlackWhite(config.Black, config.White);
			DistributeGamma(config.Gamma);
			for(short i = 0; i < (int)Channels.ImageChannelMaxCount; i++)
				_arrChannels[i].DeviceCorrected = config.DeviceCorrected;
		}

        /// <summary>
        ///     Passes the auto levels to all channels if overall changes are distributed
        /// </summary>
		protected void DistributeAutoLevels(double black, double white)
		{
			if(!OverallChangeDistributed)
				return;

			double newBlack, newWhite;
			for(short i = 0; i < (int)Channels.ImageChannelMaxCount; i++)
			{
				// A channel keeps a higher auto black or auto white than the old overall one.
				// Otherwise it takes the new value.
				newBlack = black;
				newWhite = white;
				if(_arrChannels[i].AutoBlack > base.AutoBlack && _arrChannels[i].AutoBlack > newBlack)
					newBlack = _arrChannels[i].AutoBlack;
				if(_arrChannels[i].AutoWhite > base.AutoWhite && _arrChannels[i].AutoWhite > newWhite)
					newWhite = _arrChannels[i].AutoWhite;
				_arrChannels[i].SetAutoLevels(newBlack, newWhite);
			}
		}

        /// <summary>
        ///     Passes an auto levels adjustment to all channels if overall changes are distributed
        /// </summary>
		protected void DistributeAutoAdjustment(AutoLevelsAdjustment adjustment)
		{
			if(!OverallChangeDistributed)
				return;

			for(short i = 0; i < (int)Channels.ImageChannelMaxCount; i++)
			{
				_arrChannels[i].AutoLevelEnabled = adjustment.Enabled;
				_arrChannels[i].AutoLevelMode = adjustment.AutoLevelMode;
			}

			// The white value is passed as 1.0 minus adjustment.White.
			DistributeAutoLevels(adjustment.Black, 1.0 - adjustment.White);
		}

        /// <summary>
        ///     Passes a tonal adjustment to all channels if overall changes are distributed
        /// </summary>
		protected void DistributeAdjustment(TonalAdjustment adjustment)
		{
			if(!OverallChangeDistributed)
				return;

			// Mode and enable flag are pushed first, then negative change, then the tonal config,
			// which may invert channels.
			DistributeAutoAdjustment(adjustment.AutoLevelAdjustment);

			for(short i = 0; i < (int)Channels.ImageChannelMaxCount; i++)
				_arrChannels[i].NegativeChange = adjustment.NegativeChange;

			DistributeConfig(adjustment);
		}

        /// <summary>
        ///     default initialization
        /// </summary>
		public override void DefaultInit()
		{
			base.DefaultInit();

			for(short i = 0; i < (int)Channels.ImageChannelMaxCount; i++)
			{
				_arrChannels[i] = new TonalAdjustment();
				_arrChannels[i].DefaultInit();
			}

			// New instances start in distributed mode, with every channel at its defaults.
			_bOverallChangeDistributed = true;
		}

		/// <summary>
        ///     Return the legal cannel index
		/// </summary>
		public static Channels LimitChannelIndex(Channels chan)
		{
			// Overall (-1) passes through unchanged. Any other negative value maps to blue, and
			// anything at or above 3 maps to red. Example: ImageChannelAll (3) becomes red.
			if(chan == Channels.ImageChannelOverall)
				return chan;

			if((int)chan < 0)
				chan = Channels.ImageChannelBlue;
			else if((int)chan >= (int)Channels.ImageChannelMaxCount)
				chan = Channels.ImageChannelRed;

			return chan;
		}

		/// <summary>
		/// Set the auto level flag.
		/// </summary>
		/// <param name="flag">true or false.</param>
		public void SetAutoLevelsEnable(bool flag)
		{ SetAutoLevelsEnable(flag, Channels.ImageChannelOverall); }	

		/// <summary>
		/// Set the auto levels flag.
		/// </summary>
		/// <param name="flag">true or false.</param>
		/// <param name="chan">Setting applies to this channel.</param>
		public void SetAutoLevelsEnable(bool flag, Channels chan)
		{
			// ImageChannelOverall, ImageChannelGray, DisplayChannelOverall and DisplayChannelGray
			// all equal -1, so every one of them takes this branch.
			if(chan == Channels.ImageChannelOverall)
			{
				base.AutoLevelEnabled = flag;
				if(OverallChangeDistributed)
				{
					for(short i = 0; i < (int)Channels.ImageChannelMaxCount; i++)
						_arrChannels[i].AutoLevelEnabled = flag;
				}
			}
			else
			{
				chan = LimitChannelIndex(chan);
				_arrChannels[(int)chan].AutoLevelEnabled = flag;
				// The overall value is recomputed only when the channel now disagrees with it.
				// Otherwise the base already matches.
				if(OverallChangeDistributed && 
					_arrChannels[(int)chan].AutoLevelEnabled != base.AutoLevelEnabled)
				LoadOverallFromChannels();
			}
		}

		/// <summary>
		/// Set auto levels mode.
		/// </summary>
		/// <param name="mode">Autol level type.</param>
		public void SetAutoLevelsMode(AutoLevelsAdjustment.AutoLevelsMode mode)
		{ SetAutoLevelsMode(mode, Channels.ImageChannelOverall); }

		/// <summary>
		/// Set auto levels mode.
		/// </summary>
		/// <param name="mode">Autol level type.</param>
		/// <param name="chan">Setting applies to this channel.</param>
		public void SetAutoLevelsMode(AutoLevelsAdjustment.AutoLevelsMode mode, Channels chan)
		{
			if(chan == Channels.ImageChannelOverall)
			{
				base.AutoLevelMode = mode;
				if(OverallChangeDistributed)
				{
					for(short i = 0; i < (int)Channels.ImageChannelMaxCount; i++)
						_arrChannels[i].AutoLevelMode = mode;
				}
			}
			else
			{
				chan = LimitChannelIndex(chan);
				_arrChannels[(int)chan].AutoLevelMode = mode;
				if(OverallChangeDistributed && 
					_arrChannels[(int)chan].AutoLevelMode != base.AutoLevelMode)
					LoadOverallFromChannels();
			}
		}

		/// <summary>
		/// Set auto levels values.
		/// </summary>
		/// <param name="black">Black percentage.</param>
		/// <param name="white">White percentage.</param>
		public void SetAutoLevels(double black, double white)
		{ SetAutoLevels(black, white, Channels.ImageChannelOverall); }

		/// <summary>
		/// Set auto levels values.
		/// </summary>
		/// <param name="black">Black percentage.</param>
		/// <param name="white">White percentage.</param>
		/// <param name="chan">Setting applies to this channel.</param>
		public void SetAutoLevels(double black, double white, Channels chan)
		{
			if(chan == Channels.ImageChannelOverall)
			{
				// Distribution runs before the base is set, because it compares the channels
				// against the old overall auto levels.
				DistributeAutoLevels(black, white);
				base.SetAutoLevels(black, white);
			}
			else
			{
				chan = LimitChannelIndex(chan);
				_arrChannels[(int)chan].SetAutoLevels(black, white);
                if (OverallChangeDistributed)
                    LoadOverallFromChannels();
			}
		}

		/// <summary>
		/// Set auto levels adjustment.
		/// </summary>
		/// <param name="adjustment">Autol level adjustment structure.</param>
		public void SetAutoLevelsAdjustment(AutoLevelsAdjustment adjustment)
		{ SetAutoLevelsAdjustment(adjustment, Channels.ImageChannelOverall); }

		/// <summary>
		/// Set auto levels adjustment.
		/// </summary>
		/// <param name="adjustment">Autol level adjustment structure.</param>
		/// <param name="chan">Setting applies to this channel.</param>
		public void SetAutoLevelsAdjustment(AutoLevelsAdjustment adjustment, Channels chan)
		{
			if(chan == Channels.ImageChannelOverall)
			{
				DistributeAutoAdjustment(adjustment);
				this.AutoLevelAdjustment = adjustment;
			}
			else
			{
				chan = LimitChannelIndex(chan);
				_arrChannels[(int)chan].AutoLevelAdjustment = adjustment;
                if (OverallChangeDistributed)
                    LoadOverallFromChannels();
			}
		}

		/// <summary>
		/// Set negative change flag.
		/// </summary>
		/// <param name="flag">True if negative change.</param>
		public void SetNegativeChange(bool flag)
		{ SetNegativeChange(flag, Channels.ImageChannelOverall); }	

		/// <summary>
		/// Set negative change flag.
		/// </summary>
		/// <param name="flag">True if negative change.</param>
		/// <param name="chan">Setting applies to this channel.</param>
		public void SetNegativeChange(bool flag, Channels chan)
		{
			if(chan == Channels.ImageChannelOverall)
			{
				base.NegativeChange = flag;
				if(OverallChangeDistributed)
				{
					for(short i = 0; i < (int)Channels.ImageChannelMaxCount; i++)
						_arrChannels[i].NegativeChange = flag;
				}
			}
			else
			{
				chan = LimitChannelIndex(chan);
				_arrChannels[(int)chan].NegativeChange = flag;
                if (OverallChangeDistributed)
                    LoadOverallFromChannels();
			}
		}

		/// <summary>
		/// Initialize the parameter values.
		/// </summary>
		/// <param name="config">Configuration structure.</param>
		public void Set(TonalConfig config)
		{ Set(config, Channels.ImageChannelOverall); }

		/// <summary>
		/// Initialize the parameter values.
		/// </summary>
		/// <param name="config">Configuration structure.</param>
		/// <param name="chan">Setting applies to this channel.</param>
		public void Set(TonalConfig config, Channels chan)
		{
			if(chan == Channels.ImageChannelOverall)
			{
				DistributeConfig(config);
				base.Set(config.Black, config.White, config.Gamma, config.Negative, config.DeviceCorrected);
			}
			else
			{
				chan = LimitChannelIndex(chan);
				_arrChannels[(int)chan].Set(config.Black, config.White, config.Gamma, config.Negative, config.DeviceCorrected);
				if(OverallChangeDistributed)
					LoadOverallFromChannels();
			}
		}

		/// <summary>
		/// Initialize the parameter values.
		/// </summary>
		/// <param name="adjustment">Tonal adjustment structure.</param>
		public void Set(TonalAdjustment adjustment)
		{ Set(adjustment, Channels.ImageChannelOverall); }

		/// <summary>
		/// Initialize the parameter values.
		/// </summary>
		/// <param name="adjustment">Tonal adjustment structure.</param>
		/// <param name="chan">Apply to selected channel.</param>
		public void Set(TonalAdjustment adjustment, Channels chan)
		{
			if(chan == Channels.ImageChannelOverall)
			{
				DistributeAdjustment(adjustment);
				base.Set(adjustment, adjustment.AutoLevelAdjustment, adjustment.NegativeChange);
			}
			else
			{
				chan = LimitChannelIndex(chan);
				_arrChannels[(int)chan].Set(adjustment, adjustment.AutoLevelAdjustment, adjustment.NegativeChange);
				if(OverallChangeDistributed)
					LoadOverallFromChannels();
			}
		}

		/// <summary>
		/// Set tonal adjustments.
		/// </summary>
		/// <param name="config">Configuration to use.</param>
		/// <param name="adjust">Auto level adjustment.</param>
		public override void Set(TonalConfig config, AutoLevelsAdjustment adjust)
		{ Set(config, adjust, false); }

		/// <summary>
		/// Set tonal adjustments.
		/// </summary>
		/// <param name="config">Configuration to use.</param>
		/// <param name="adjust">Auto level adjustment.</param>
		/// <param name="negChange">True if a negative tonal change.</param>
		public override void Set(TonalConfig config, AutoLevelsAdjustment adjust, bool negChange)
		{ Set(config, adjust, negChange, Channels.ImageChannelOverall); }

		/// <summary>
		/// Set tonal adjustments.
		/// </summary>
		/// <param name="config">Configuration to use.</param>
		/// <param name="adjust">Auto level adjustment.</param>
		/// <param name="negChange">True if a negative tonal change.</param>
		/// <param name="chan">Apply to selected channel.</param>
		public void Set(TonalConfig config, AutoLevelsAdjustment adjust, bool negChange, Channels chan)
		{
			// Order matters: the auto levels and the negative-change flag are set before the
			// config, which may invert channels and recompute the overall values.
			SetAutoLevelsAdjustment(adjust, chan);
			SetNegativeChange(negChange, chan);
			Set(config, chan);
		}

		/// <summary>
		/// Negative source negative.
		/// </summary>
		/// <param name="flag">True if negative, false if positive</param>
		/// <param name="chan">Setting applies to this channel.</param>
		public void SetNegativeFlag(bool flag, Channels chan)
		{
			if(chan == Channels.ImageChannelOverall)
			{
				// Sets only the flag, without inverting any ranges. InvertIntensityRange is the
				// path that flips the levels.
				base.Negative = flag;
				if(OverallChangeDistributed)
				{
					for(short i = 0; i < (int)Channels.ImageChannelMaxCount; i++)
						_arrChannels[i].Negative = flag;
				}
			}
			else
			{
				chan = LimitChannelIndex(chan);
				_arrChannels[(int)chan].Negative = flag;
				if(OverallChangeDistributed)
					LoadOverallFromChannels();
			}
		}

		/// <summary>
		/// Set the black and white values.
		/// </summary>
		/// <param name="black">Black percentage.</param>
		/// <param name="white">White percentage.</param>
		public void SetBlackWhite(double black, double white)
		{
			SetBlackWhite(black, white, Channels.ImageChannelOverall);
		}

		/// <summary>
		/// Set the black and white value.
		/// </summary>
		/// <param name="black">Black percentage.</param>
		/// <param name="white">White percentage.</param>
		/// <param name="chan">Apply to this channel.</param>         
		public void SetBlackWhite(double black, double white, Channels chan)
		{
			if(chan == Channels.ImageChannelOverall)
			{
				DistributeBlackWhite(black, white);
				base.SetBlackWhite(black, white);
			}
			else
			{
				chan = LimitChannelIndex(chan);
				_arrChannels[(int)chan].SetBlackWhite(black, white);
				if(OverallChangeDistributed)
					LoadOverallFromChannels();
			}
		}

		/// <summary>
		/// Set the gamma.
		/// </summary>
		public void SetGamma(double gamma)
		{
			SetGamma(gamma, Channels.ImageChannelOverall);
		}

		/// <summary>
		/// Set the gamma, channel specific.
		/// </summary>
		/// <param name="chan">Apply to this channel.</param>
		public void SetGamma(double gamma, Channels chan)
		{
			if(chan == Channels.ImageChannelOverall)
			{
				DistributeGamma(gamma);
				base.Gamma = gamma;
			}
			else
			{
				chan = LimitChannelIndex(chan);
				_arrChannels[(int)chan].Gamma = gamma;
				if(OverallChangeDistributed)
					LoadOverallFromChannels();
			}
		}

		/// <summary>
		/// Set overall tonal adjustment.
		/// </summary>
		public override void Set(double black, double white, double gamma)
		{
			Set(black, white, gamma, false);
		}

		/// <summary>
		/// Set overall tonal adjustment.
		/// </summary>
		public override void Set(double black, double white, double gamma, bool negative)
		{
			Set(black, white, gamma, negative, false);
		}


		/// <summary>
		/// Set tonal adjustment using separate values.
		/// </summary>
		public override void Set(double black, double white, double gamma, bool negative, bool corrected)
		{
			Set(black, white, gamma, negative, corrected, Channels.ImageChannelOverall);
		}

		/// <summary>
		/// Set tonal adjustment using separate values.
		/// </summary>
		public void Set(double black, double white, double gamma, bool negative, bool corrected, Channels chan)
		{
			Set(new TonalConfig(black, white, gamma, negative, corrected), chan);
		}

		/// <summary>
		/// Set source to negative.
		/// </summary>
		/// <param name="chan">Channnel to invert.</param>
		public void SetNegative(Channels chan)
		{
			// Inverts only when the state differs, so calling this repeatedly leaves the range
			// unchanged.
			if(!Negative(chan))
				InvertIntensityRange(chan);
		}

		/// <summary>
		/// Set source to positive.
		/// </summary>
		/// <param name="chan">Channnel to set to positive.</param>
		public void SetPositive(Channels chan)
		{
			if(Negative(chan))
				InvertIntensityRange(chan);
		}

		/// <summary>
		/// Invert the tonal adjustment intensity range.
		/// </summary>
		/// <param name="chan">Channnel to invert.</param>
		public void InvertIntensityRange(Channels chan)
		{
			if(chan == Channels.ImageChannelOverall)
			{
				// Channels are reversed before the base, mirroring the other overall setters that
				// distribute before they update.
				DistributeReversal();
				base.InvertIntensityRange();
			}
			else
			{
				chan = LimitChannelIndex(chan);
				_arrChannels[(int)chan].InvertIntensityRange();
				if(OverallChangeDistributed)
					LoadOverallFromChannels();
			}
		}

		/// <summary>
		/// Auto level enable flag accessor.
		/// </summary>
		public bool AutoLevelEnabled(Channels chan)
		{
			if(chan == Channels.ImageChannelOverall)
				return base.AutoLevelEnabled;
			else
			{
				chan = LimitChannelIndex(chan);
				return _arrChannels[(int)chan].AutoLevelEnabled;
			}
		}

		/// <summary>
		/// Return auto level tonal adjustment type.
		/// </summary>
		public AutoLevelsAdjustment.AutoLevelsMode AutoLevelMode(Channels chan)
		{
			if(chan == Channels.ImageChannelOverall)
				return base.AutoLevelMode;
			else
			{
				chan = LimitChannelIndex(chan);
				return _arrChannels[(int)chan].AutoLevelMode;
			}
		}

		/// <summary>
		/// Return auto level black percentage.
		/// </summary>
		public double AutoBlack(Channels chan)
		{
			if(chan == Channels.ImageChannelOverall)
				return base.AutoBlack;
			else
			{
				chan = LimitChannelIndex(chan);
				return _arrChannels[(int)chan].AutoBlack;
			}
		}

		/// <summary>
		/// Return auto level white percentage.
		/// </summary>
		public double AutoWhite(Channels chan)
		{
			if(chan == Channels.ImageChannelOverall)
				return base.AutoWhite;
			else
			{
				chan = LimitChannelIndex(chan);
				return _arrChannels[(int)chan].AutoWhite;
			}
		}

		/// <summary>
		/// Copy the auto levels values.
		/// </summary>
		/// <param name="black">Black level percentage.</param>
		/// <param name="white">White level percentage.</param>
		public void GetAutoLevels(out double black, out double white, Channels chan)
		{
			if(chan == Channels.ImageChannelOverall)
				GetAutoLevels(out black, out white);
			else
			{
				chan = LimitChannelIndex(chan);
				_arrChannels[(int)chan].GetAutoLevels(out black, out white);
			}
		}

		/// <summary>
		/// Return AutoLevelsAdjustment structure.
		/// </summary>
		public AutoLevelsAdjustment AutoLevelsAdjustment(Channels chan)
		{
			if(chan == Channels.ImageChannelOverall)
				return AutoLevelAdjustment;
			else
			{
				chan = LimitChannelIndex(chan);
				return _arrChannels[(int)chan].AutoLevelAdjustment;
			}
		}

		/// <summary>
		/// Negative change flag accessor.
		/// </summary>
		public bool NegativeChange(Channels chan)
		{
			if(chan == Channels.ImageChannelOverall)
				return base.NegativeChange;
			else
			{
				chan = LimitChannelIndex(chan);
				return _arrChannels[(int)chan].NegativeChange;
			}
		}

		/// <summary>
		/// Negative flag accessor</summary>
		public bool Negative(Channels chan)
		{
			if(chan == Channels.ImageChannelOverall)
				return base.Negative;
			else
			{
				chan = LimitChannelIndex(chan);
				return _arrChannels[(int)chan].Negative;
			}
		}

		/// <summary>
		/// Black percentage value accessor.
		/// </summary>
		public double Black(Channels chan)
		{
			if(chan == Channels.ImageChannelOverall)
				return base.Black;
			else
			{
				chan = LimitChannelIndex(chan);
				return _arrChannels[(int)chan].Black;
			}
		}

		/// <summary>
		/// White percentage value accessor.
		/// </summary>
		public double White(Channels chan)
		{
			if(chan == Channels.ImageChannelOverall)
				return base.White;
			else
			{
				chan = LimitChannelIndex(chan);
				return _arrChannels[(int)chan].White;
			}
		}


		/// <summary>
		/// Gamma value accessor.
		/// </summary>
		public double Gamma(Channels chan)
		{
			if(chan == Channels.ImageChannelOverall)
				return base.Gamma;
			else
			{
				chan = LimitChannelIndex(chan);
				return _arrChannels[(int)chan].Gamma;
			}
		}

		/// <summary>
		/// Copy the black level and white level percentages.
		/// </summary>
		public void GetBlackWhite(out double black, out double white, Channels chan)
		{
			if(chan == Channels.ImageChannelOverall)
				GetBlackWhite(out black, out white);
			else
			{
				chan = LimitChannelIndex(chan);
				_arrChannels[(int)chan].GetBlackWhite(out black, out white);
			}
		}

		/// <summary>
		/// Return a tonal adjustment for the channel specified or the overall adjustment.
		/// </summary>
		public TonalAdjustment TonalAdjustment(Channels chan)
		{
			if(chan == Channels.ImageChannelOverall)
				return this;
			else
			{
				chan = LimitChannelIndex(chan);
				// Returns the stored channel object rather than a copy, so edits to it bypass the
				// overall recomputation.
				return _arrChannels[(int)chan];
			}
		}

		/// <summary>
		/// Set channel/overall change distribution.
		/// </summary>
		public void SetOverallChangeDistributed(bool distribute)
		{
			if(_bOverallChangeDistributed == distribute)
				return;
			// The order of flag change and recomputation matters. Extract divides the channel
			// gammas only when the flag is already false, and Spread returns early unless the flag
			// is still false.
			if(_bOverallChangeDistributed)
			{		// transition to undistributed
				_bOverallChangeDistributed = false;
				// Leaving distributed mode keeps the channels' combined values in the base and
				// makes the channel gammas relative to it.
				ExtractOverallFromChannels();
			}
			else
			{		//transition to distributed
				// Entering distributed mode first folds the overall values into absolute channel
				// values, then recomputes the overall values from them.
				SpreadOverallToChannels();
				_bOverallChangeDistributed = true;
				ExtractOverallFromChannels();
			}
		}

		/// <summary>
		/// Load the overall values from the channel adjustments.
		/// </summary>
		/// <remarks>If channel changes are not distributed the channel gamma values are divided
		/// by the overall gamma value</remarks>
		public void ExtractOverallFromChannels()
		{
			LoadOverallFromChannels();
			if(!_bOverallChangeDistributed)
			{
				for(short i = 0; i < (int)Channels.ImageChannelMaxCount; i++)
					_arrChannels[i].Gamma = Gamma((Channels)i) / base.Gamma;
			}
		}


		/// <summary>
		/// Load the channel adjustments from the overall values.
		/// </summary>
		/// <remarks>If channel changes are not distributed the gamma values are multiplied 
		/// by the overall gamma value</remarks>
		public void SpreadOverallToChannels()
		{
			if(_bOverallChangeDistributed)
				return;

			// Negative is decided by majority: at least two of the three channels.
			short cnt = 0;
			bool negativeAll = false;
			short i;
			for(i = 0; i < (int)Channels.ImageChannelMaxCount; i++)
			{
				if(_arrChannels[i].Negative)
					cnt++;
			}
			if(cnt > 1)
				negativeAll = true;

			for(i = 0; i < (int)Channels.ImageChannelMaxCount; i++)
			{
				// When the overall negative flag differs from the channel majority, every channel
				// is inverted, including channels that already matched.
				if(base.Negative != negativeAll)
					_arrChannels[i].InvertIntensityRange();

				double black, white;
				_arrChannels[i].GetAutoLevels(out black, out white);
				// Auto levels take the larger of the channel and overall values. Black takes the
				// larger value and white the smaller, so the tighter range wins.
				if(base.AutoBlack > black)
					black = base.AutoBlack;
				if(base.AutoWhite > white)
					white = base.AutoWhite;
				_arrChannels[i].SetAutoLevels(black, white);

				_arrChannels[i].GetBlackWhite(out black, out white);
				if(base.Black > black)
					black = base.Black;
				if(base.White < white)
					white = base.White;
				_arrChannels[i].SetBlackWhite(black, white);

				// The channel gamma is relative in undistributed mode, so multiplying by the
				// overall gamma makes it absolute.
				_arrChannels[i].Gamma = base.Gamma * _arrChannels[i].Gamma;
				_arrChannels[i].AutoLevelEnabled = base.AutoLevelEnabled;
				_arrChannels[i].AutoLevelMode = base.AutoLevelMode;
				_arrChannels[i].NegativeChange = base.NegativeChange;
				_arrChannels[i].DeviceCorrected = DeviceCorrected;
			}

			// The base is reset to neutral (no auto clip, full 0..1 range, gamma 1) so that the
			// overall values are not applied a second time on top of the channels.
			base.SetAutoLevels(0.0, 0.0);
			base.SetBlackWhite(0.0, 1.0);
			base.Gamma = 1.0;
		}

		/// <summary>
		/// Load the overall tonal structure with values computed from the channel tonal structures.
		/// </summary>
		protected void LoadOverallFromChannels()
		{
			short negCnt = 0;
			// Black starts at 1.0 and white at 0.0, so the loop yields the widest range: the
			// lowest black and the highest white.
			double black = 1.0;
			double white = 0.0;
			double gamma = 0.0;
			double autoBlack = 1.0;
			// The auto white starts at 1.0 and takes the minimum, like the auto black, not the
			// maximum used for white.
			double autoWhite = 1.0;
			short autoCnt = 0;
			short autoMode = 0;

			short devCnt = 0;
			short revCnt = 0;

			short i;
			for(i = 0; i < (int)Channels.ImageChannelMaxCount; i++)
			{
				if(_arrChannels[i].DeviceCorrected)
					devCnt++;

				if(_arrChannels[i].NegativeChange)
					revCnt++;

				if(_arrChannels[i].Negative)
					negCnt++;
				
				if(_arrChannels[i].Black < black)
					black = _arrChannels[i].Black;
				if(_arrChannels[i].White > white)
					white = _arrChannels[i].White;
				
				if(_arrChannels[i].AutoBlack < autoBlack)
					autoBlack = _arrChannels[i].AutoBlack;
				if(_arrChannels[i].AutoWhite < autoWhite)
					autoWhite = _arrChannels[i].AutoWhite;


				gamma += _arrChannels[i].Gamma;

				if(_arrChannels[i].AutoLevelEnabled)
				{
					autoCnt++;
					autoMode += (short)_arrChannels[i].AutoLevelMode;
				}
			}
			// Integer division makes this a majority test: 1 of 3 gives 2/3 = 0, and 2 of 3 gives
			// 4/3 = 1.
			base.NegativeChange = (revCnt*2/(int)Channels.ImageChannelMaxCount) > 0;
			DeviceCorrected = (devCnt*2/(int)Channels.ImageChannelMaxCount) > 0;
			base.Negative = (negCnt > 1);
			// Auto levels stay enabled overall only when all three channels have them enabled.
			bool autoEnable = (autoCnt == (int)Channels.ImageChannelMaxCount);
			AutoLevelsAdjustment.AutoLevelsMode autoType = SELVEZA.Image.Operations.AutoLevelsAdjustment.AutoLevelsMode.BlackWhite;
			if(autoEnable)
			{
				short val = (short)(autoMode / (int)Channels.ImageChannelMaxCount);
				// The mean mode is used only when the sum divides evenly by 3. Example: modes 1,
				// 1, 1 sum to 3 and give mode 1. Any remainder disables the overall auto levels.
				if(autoMode == (val * (int)Channels.ImageChannelMaxCount))
					autoType = (AutoLevelsAdjustment.AutoLevelsMode)val;
				else
					autoEnable = false;
			}
			base.AutoLevelEnabled = autoEnable;
			base.AutoLevelMode = autoType;
			base.SetAutoLevels(autoBlack, autoWhite);
			base.SetBlackWhite(black, white);
			// The overall gamma is the plain average of the three channel gammas.
			gamma /= (double)Channels.ImageChannelMaxCount;
			base.Gamma = gamma;
		}

		/// <summary>
		/// Distribute the overall adjustment to the channels.
		/// </summary>
		/// <remarks>If overall changes are distributed the overall adjustment is assigned to
		/// the channels. If not the overall adjustment values are computed, then the channels are reset and 
		/// the overall change is spread.</remarks>
		public void CopyOverallToChannels()
		{
			if(_bOverallChangeDistributed)
			{
				for(short i = 0; i < (int)Channels.ImageChannelMaxCount; i++)
					_arrChannels[i] = new TonalAdjustment(this);
			}
			else
			{
				// The overall values are computed first, then the channels are reset and rebuilt
				// from them.
				ExtractOverallFromChannels();
				for(short j = 0; j < (int)Channels.ImageChannelMaxCount; j++)
					_arrChannels[j].DefaultInit();
				SpreadOverallToChannels();
			}
		}

		/// <summary>
		/// Check for equal values.
		/// </summary>
		public override bool Equals(object obj)
		{
			// The cast throws for null is not a concern here, but any argument that is not a
			// ColorTonalAdjustment makes the cast throw.
			ColorTonalAdjustment c = (ColorTonalAdjustment)obj;
			bool equalChannels = true;
			for(short i = 0; i < (int)Channels.ImageChannelMaxCount; i++)
			{
				if(!_arrChannels[i].Equals(c._arrChannels[i]))
					equalChannels = false;
			}

			// The channels are compared first, then the base values. Both must match for the
			// result to be true.
			if(!base.Equals(c))
				return false;
			return equalChannels;
		}

		public override int GetHashCode()
		{
			// Uses only the base values, so any objects that are equal here also share a hash
			// code.
			return base.GetHashCode ();
		}
    }  // class ColorTonalAdjustment
} // namespace


// End of file.
