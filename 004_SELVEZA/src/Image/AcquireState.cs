/*
 * Holds the settings and descriptive fields of an image acquisition as named entries in an
 * inherited property store, and each getter passes a default for when its key is absent.
 * AcquireSensitivity keeps a binning size under the key "Binning" as a two-element int array.
 * AcquireState nests one of these under "Sensitivity", alongside exposure, display, region and
 * text fields. SensitivityList reads numbered sensitivity entries out of another profile and finds
 * one by binning. Both profile classes load themselves from XML through the base class and copy
 * themselves by cloning the underlying Hashtable.
 */
using System;
using System.Collections;
using System.Xml;
using System.Drawing;
using SELVEZA.SharedLibrary.Storage;
using SELVEZA.Image.Exceptions;

namespace SELVEZA.Image
{
  public class AcquireSensitivity : PrivateProfile
  {
    /// <summary>
    /// A new instance writes 1x1 binning into its table, so Binning holds a value before any XML is
    /// read.
    /// </summary>
    public AcquireSensitivity()
    {
      DefaultInit();
    }

    private void DefaultInit()
    {
      Binning = new System.Drawing.Size(1,1);
      string s = Binning.ToString();
    }

    #region Properties

    public Size Binning
    {
      get
      {
        const string sectionName = "Binning";
        // Binning is stored as {width, height}, so a stored {2,4} becomes a Size of width 2 and
        // height 4; {1,1} is the fallback passed for a missing key.
        int[] ints = (int[])this.GetProperty(sectionName, new int[] {1,1});
        return new System.Drawing.Size(ints[0], ints[1]);
      }
      set
      {
        const string sectionName = "Binning";
        int[] ints = {value.Width, value.Height};
        this.SetProperty(sectionName, ints);
      }
    }

    /// <summary>
    /// Read-only text form of the same "Binning" entry: width, then "x", then height, so {2,4}
    /// gives "2x4".
    /// </summary>
    public String Bin
    {
      get
      {
        const string sectionName = "Binning";
        int[] ints = (int[])this.GetProperty(sectionName, new int[] {1,1});
        return Convert.ToString(ints[0]) + "x" + Convert.ToString(ints[1]);
      }
    }

    #endregion Properties

    #region XmlLoadSaveInterface 
    /// <summary>
    /// Loads into this instance and returns the same object, not a new one.
    /// </summary>
    public override object FromXmlElement(XmlElement element)
    {
      this.SetValueFromXmlElement(element);
      return this;
    }
    #endregion  XmlLoadSaveInterface

    #region Methods
    /// <summary>
    /// Hashtable.Clone is a shallow copy: the new instance gets its own table of keys, but
    /// reference-type values in it are shared with the original.
    /// </summary>
    public AcquireSensitivity Clone()
    {
      AcquireSensitivity newSC = new AcquireSensitivity();
      newSC.privateProfile = (Hashtable)this.privateProfile.Clone();
      return newSC;
    }
    #endregion Methods
  }

  public class SensitivityList
  {
    AcquireSensitivity[] sensArray = null;

    public int Length
    {
      get
      {
        return sensArray.Length;
      }
    }

    /// <summary>
    /// Out-of-range indexes are clamped rather than rejected: with three entries, -2 returns entry
    /// 0 and 7 returns entry 2.
    /// </summary>
    public AcquireSensitivity this[int index]
    {
      get
      {
        if (index < 0)
          index = 0;
        else if (index >= sensArray.Length)
          index = sensArray.Length-1;

        return sensArray[index];
      }
    }

    /// <summary>
    /// An empty profile yields one default 1x1 sensitivity. Otherwise the profile's entry count
    /// decides how many are read, using the keys "Sensitivity 1" to "Sensitivity N", with a new
    /// AcquireSensitivity passed as the fallback for each. Either way the array is never empty.
    /// </summary>
    public SensitivityList(PrivateProfile profile)
    {
      if (profile.GetHashTable().Count == 0)
      {
        sensArray = new AcquireSensitivity[1];
        sensArray[0] = new AcquireSensitivity();
        return;
      }

      sensArray = new AcquireSensitivity[profile.GetHashTable().Count];

      for ( int i=0 ; i<profile.GetHashTable().Count ; ++i )
        sensArray[i] = (AcquireSensitivity)profile.GetProperty("Sensitivity " + (i+1).ToString() , new AcquireSensitivity() );
    }

    /// <summary>
    /// Compares Binning only, using Size equality, and returns the first matching position or -1.
    /// </summary>
    public int FindEntry(AcquireSensitivity sensitivity)
    {
      for (int i=0 ; i<sensArray.Length ; ++i )
      {
        if (sensitivity.Binning == sensArray[i].Binning )
          return i;
      }

      return -1;
    }
  }
  /// <summary>
  /// The constructor writes defaults for four settings; every other getter relies on the fallback
  /// value given inline.
  /// </summary>
  public class AcquireState : PrivateProfile
	{
    #region Constructor
    public AcquireState()
		{      
      DefaultInit();
    }
    #endregion Constructor

		#region Methods
		/// <summary>
		/// After the shallow table copy, a separately cloned AcquireSensitivity is written into the
		/// copy's "Sensitivity" entry. This replaces the reference carried over from the original's
		/// table.
		/// </summary>
		public AcquireState Clone()
		{
			AcquireState newAS = new AcquireState();
			newAS.privateProfile = (Hashtable)this.privateProfile.Clone();
			newAS.Sensitivity = this.Sensitivity.Clone();
			return newAS;
		}
    #endregion Methods

    #region XmlLoadSaveInterface 
    public override object FromXmlElement(XmlElement element)
    {
      this.SetValueFromXmlElement(element);
      return this;
    }
    #endregion  XmlLoadSaveInterface

    #region Private 

    private void DefaultInit()
    {
      ExposureTime    = 0;
      Sensitivity     = new AcquireSensitivity();
      SaturationEnabled = false;
      NegativeDisplay = false;
    }
    #endregion Private

    #region Properties
    public Boolean AutoContrast
		{
			get
			{
				return this.GetProperty("AutoContrast", false);
			}
			set
			{
				this.SetProperty("AutoContrast", value);
			}
		}
    public Int32 ExposureTime
		{
			get
			{
				return this.GetProperty("ExposureTime", 0);
			}
			set
			{
				this.SetProperty("ExposureTime", value);
			}
		}
    /// <summary>
    /// Stored as a whole AcquireSensitivity object rather than a flat value; a new default instance
    /// is passed as the fallback.
    /// </summary>
    public AcquireSensitivity Sensitivity
		{
			get
			{
				return (AcquireSensitivity)this.GetProperty("Sensitivity", 
					new AcquireSensitivity());
			}
			set
			{
				this.SetProperty("Sensitivity", value);
			}
		}
    public Boolean SaturationEnabled
		{
			get
			{
				return this.GetProperty("SaturationEnabled", false);
			}
			set
			{
				this.SetProperty("SaturationEnabled", value);
			}
		}
    public Boolean NegativeDisplay
    {
      get
      {
        return this.GetProperty("NegativeDisplay", false);
      }
      set
      {
        this.SetProperty("NegativeDisplay", value);
      }
    }
		/// <summary>
		/// Stored as {left, top, right, bottom}, not {x, y, width, height}. The fallback
		/// {0,0,2048,2048} is a 2048x2048 rectangle at the origin. Setting a 100x50 rectangle at
		/// (10,20) stores {10,20,110,70}, which FromLTRB turns back into the same rectangle.
		/// </summary>
		public Rectangle ZoomROI
		{
			get
			{
				int[] ar = this.GetProperty("ZoomROI", 
					new int[] {0, 0, 2048, 2048});
				return Rectangle.FromLTRB(ar[0], ar[1], ar[2], ar[3]);
			}
			set
			{
				int[] ar = new int[4];
				ar[0] = value.Left;
				ar[1] = value.Top;
				ar[2] = value.Right;
				ar[3] = value.Bottom;
				this.SetProperty("ZoomROI", ar);
			}
		}
    public Boolean DarkmasterPerformed
		{
			get
			{
				return this.GetProperty("DarkmasterPerformed", false);
			}
			set
			{
				this.SetProperty("DarkmasterPerformed", value);
			}
		}
		public String FilterName
		{
			get
			{
				return this.GetProperty("FilterName", "");
			}
			set
			{
				this.SetProperty("FilterName", value);
			}
		}
		public String AperturePos
		{
			get
			{
				return this.GetProperty("Aperture Position", "");
			}
			set
			{
				this.SetProperty("Aperture Position", value);
			}
		}
		public String FocusPos
		{
			get
			{
				return this.GetProperty("Focus Position", "");
			}
			set
			{
				this.SetProperty("Focus Position", value);
			}
		}
		public String FolderName
		{
			get
			{
				return this.GetProperty("FolderName", "");
			}
			set
			{
				this.SetProperty("FolderName", value);
			}
		}
		public String FileName
		{
			get
			{
				return this.GetProperty("FileName", "");
			}
			set
			{
				this.SetProperty("FileName", value);
			}
		}
		public String ImageName
		{
			get
			{
				return this.GetProperty("ImageName", "");
			}
			set
			{
				this.SetProperty("ImageName", value);
			}
		}
		public String ExposureMode
		{
			get
			{
				return this.GetProperty("ExposureMode", "");
			}
			set
			{
				this.SetProperty("ExposureMode", value);
			}
		}
		/// <summary>
		/// White, black and gamma levels are kept as text, so callers must parse them; their
		/// fallbacks are "65535", "0" and "1".
		/// </summary>
		public String WhiteValue
		{
			get
			{
				return this.GetProperty("WhiteValue", "65535");
			}
			set
			{
				this.SetProperty("WhiteValue", value);
			}
		}
		public String BlackValue
		{
			get
			{
				return this.GetProperty("BlackValue", "0");
			}
			set
			{
				this.SetProperty("BlackValue", value);
			}
		}
		public String GammaValue
		{
			get
			{
				return this.GetProperty("GammaValue", "1");
			}
			set
			{
				this.SetProperty("GammaValue", value);
			}
		}
		public String ExposureTimeText
		{
			get
			{
				return this.GetProperty("ExposureTimeText", "");
			}
			set
			{
				this.SetProperty("ExposureTimeText", value);
			}
		}
		public String AcquisitionTime
		{
			get
			{
				return this.GetProperty("AcquisitionTime", "");
			}
			set
			{
				this.SetProperty("AcquisitionTime", value);
			}
		}
		public String AcquisitionDate
		{
			get
			{
				return this.GetProperty("AcquisitionDate", "");
			}
			set
			{
				this.SetProperty("AcquisitionDate", value);
			}
		}

		public String User
		{
			get
			{
				return this.GetProperty("User", "");
			}
			set
			{
				this.SetProperty("User", value);
			}
		}

		public String Project
		{
			get
			{
				return this.GetProperty("Project", "");
			}
			set
			{
				this.SetProperty("Project", value);
			}
		}
		public String ExperimentNotes
		{
			get
			{
				return this.GetProperty("ExperimentNotes", "");
			}
			set
			{
				this.SetProperty("ExperimentNotes", value);
			}
		}
		public String Modified
		{
			get
			{
				return this.GetProperty("Modified", "No");
			}
			set
			{
				this.SetProperty("Modified", value);
			}
		}
		public String Instrument
		{
			get
			{
				return this.GetProperty("Instrument", "Fast Imager");
			}
			set
			{
				this.SetProperty("Instrument", value);
			}
		}
		public String SerialNumber
		{
			get
			{
				return this.GetProperty("SerialNumber", "");
			}
			set
			{
				this.SetProperty("SerialNumber", value);
			}
		}
		public String SoftwareVersion
		{
			get
			{
				return this.GetProperty("SoftwareVersion", "1.0");
			}
			set
			{
				this.SetProperty("SoftwareVersion", value);
			}
		}
		public String Temperature
		{
			get
			{
				return this.GetProperty("Temperature", "-10.0f");
			}
			set
			{
				this.SetProperty("Temperature", value);
			}
		}
		#endregion Properties
	}
}
