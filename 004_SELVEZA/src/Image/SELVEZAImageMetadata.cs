/*
 * Carries capture metadata for an image as plain get/set properties with no checks: application,
 * author, exposure settings, per-channel exposure times, binning, light source, filter wheel,
 * calibration, tray and aperture type. It is marked Serializable and can be cloned; Clone gives a
 * shallow copy, which is enough because every field is a string, bool or double.
 */
using System;

namespace SELVEZA.Image
{
	/// <summary>
	/// Summary for the SELVEZA image metadata class.
	/// </summary>
	[Serializable]
	public class SELVEZAImageMetadata:ICloneable
	{
		/// <summary>
		/// Only these first three strings start as empty; the other string fields stay null until
		/// set, so readers must allow null.
		/// </summary>
		string _application = string.Empty;
        string _TrayType = string.Empty;
        string _ApertureType=string.Empty;
        bool _autoContrast;
		double _exposureTime;
		string _binning;
		bool _saturationEnabled;
		string _author;
		string _lightSource;
		string _filterWheel;
		string _exposureType;
		string _calibration;
		/// <summary>
		/// Stored as a string, so no date format is enforced or parsed here.
		/// </summary>
		string _capturedDateTime;
		/// <summary>
		/// The three channel times are stored apart from ExposureTime, and nothing here keeps them
		/// in step.
		/// </summary>
		double _RedChannelExposureTime;
		double _GreenChannelExposureTime;
		double _BlueChannelExposureTime;

		public object Clone()
		{
			// MemberwiseClone copies each field; strings are immutable, so setting a property on
			// the copy never changes the original.
			return this.MemberwiseClone();
		}

		#region Properties
		public string Calibration
		{
			get
			{
				return _calibration;
			}
			set
			{
				_calibration = value;
			}
		}
		public string CapturedDateTime
		{
			get
			{
				return _capturedDateTime;
			}
			set
			{
				_capturedDateTime = value;
			}
		}
		public string ExposureType
		{
			get
			{
				return _exposureType;
			}
			set
			{
				_exposureType = value;
			}
		}
		public string FilterWheel
		{
			get
			{
				return _filterWheel;
			}
			set
			{
				_filterWheel = value;
			}
		}
		public string LightSource
		{
			get
			{
				return _lightSource;
			}
			set
			{
				_lightSource = value;
			}
		}
		public string Application
		{
			get
			{
				return _application;
			}
			set
			{
				_application = value;
			}
		}
		public string Author
		{
			get
			{
				return _author;
			}
			set
			{
				_author = value;
			}
		}
		public bool AutoContrast
		{
			get
			{
				return _autoContrast;
			}
			set
			{
				_autoContrast = value;
			}
		}
		/// <summary>
		/// Any double is accepted, including negative values or NaN, and no unit is fixed here.
		/// </summary>
		public double ExposureTime
		{
			get
			{
				return _exposureTime;
			}
			set
			{
				_exposureTime = value;
			}
		}
		public string Binning
		{
			get
			{
				return _binning;
			}
			set
			{
				_binning = value;
			}
		}
		public bool SaturationEnabled
		{
			get
			{
				return _saturationEnabled;
			}
			set
			{
				_saturationEnabled = value;
			}
		}
		/// <summary>
		/// 红色通道曝光时间
		/// </summary>
		public double RedChannelExposureTime 
		{ 
			get
			{
				return _RedChannelExposureTime;
			}
			set
			{
				_RedChannelExposureTime = value;
			} 
		}
		/// <summary>
		/// 绿色通道曝光时间
		/// </summary>
		public double GreenChannelExposureTime 
		{ 
			get
			{
				return _GreenChannelExposureTime;
			}
			set
			{
				_GreenChannelExposureTime = value;
			} 
		}
		/// <summary>
		/// 蓝色通道曝光时间
		/// </summary>
		public double BlueChannelExposureTime 
		{ 
			get
			{
				return _BlueChannelExposureTime;
			}
			set
			{
				_BlueChannelExposureTime = value;
			} 
		}
        /// <summary>
        /// 样品盘类型
        /// </summary>
        public string TrayType
        {
            get
            {
                return _TrayType;
            }
            set
            {
                _TrayType = value;
            }
        }
        /// <summary>
        /// 光圈类型
        /// </summary>
        public string ApertureType
        {
            get
            {
                return _ApertureType;
            }
            set
            {
                _ApertureType = value;
            }
        }
		#endregion
	}
}
