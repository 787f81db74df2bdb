namespace SELVEZA.Image.Operations
{
  using System;
  using System.Drawing;
  using System.Windows;

  // Summary:
  //     Correct the monitor's gamma luminance response.
  //
  //  Remarks:
  //      The Four Elements of Color Management:
  //      1. Color profile (input, output and monitor)
  //      2. Color engine (model, pipeline/plug-in, rendering/sensitivity rule)
  //      3. Color data (linear scale, Treg)
  //      4. Human perception (visual appearance, ambient and flare
  //
  //      This class deals with the monitor profile only.
  //
  //      Reference: http://www.color.org
  public class MonitorProfile
  {
    //Macros
    public const double constResponseGamma		= 2.2;
    public const double constAmbientGamma = 1.0;
    public const double constViewingFlare = 1.0;
    public const double constFlareGamma	= 1.0;

    public const double constResponseGammaMax	= 4.0;	
    public const double constAmbientGammaMax = 1.5;
    public const double constViewingFlareMax = 5.0;

    //Member Variables
    double _dResponseGamma;
    double _dAmbientGamma;
    double _dViewingFlare;
    double _dCorrectionGamma;
    short _sScaleFactor;	//for the 16-bit image

    //Constructor
    public MonitorProfile()
    {
      DefaultInit();
    }

    //Properties
    public double ResponseGamma
    {
      get
      {
        return _dResponseGamma;
      }
    }
    public double AmbientGamma
    {
      get
      {
        return _dAmbientGamma;
      }
    }
    public double Flare
    {
      get
      {
        return _dViewingFlare;
      }
    }
    public double CorrectionGamma
    {
      get
      {
        return _dCorrectionGamma;
      }
    }

    //Methods
    public void ChangeCorrections()
    {
      // Correction gamma is ambient times flare over response. With the defaults this is 1.0 * 1.0
      // / 2.2 ≈ 0.4545, so the apparent gamma is 2.2.
      _dCorrectionGamma = _dAmbientGamma*constFlareGamma/_dResponseGamma;
    }

    public void DefaultInit()
    {
      _dResponseGamma = constResponseGamma;
      _dAmbientGamma = constAmbientGamma;
      _dViewingFlare = constViewingFlare;
      _sScaleFactor = 255;
      ChangeCorrections();
    }

    public void AdjustApparentGamma(double gamma)
    {
      // Apparent gamma is the reciprocal of correction gamma. For example, asking for 2.0 requests
      // a correction gamma of 0.5.
      AdjustCorrectionGamma(1.0/gamma);
    }

    public void AdjustCorrectionGamma(double gamma)
    {
      if (gamma > 0.0)
      {
        // This inverts the correction formula to get a response gamma. For example, correction 0.5
        // with ambient 1.0 gives response 2.0. A result outside [0.25, 4.0] is ignored by
        // SetResponseGamma, so nothing changes.
        SetResponseGamma(_dAmbientGamma*constFlareGamma/gamma);
      }
    }
    public double ApparentGamma()
    {
      return 1.0/(this.CorrectionGamma);
    }

    public short CorrectIntensity(short intensity)
    {
      // The intensity is normalised to 0..1 by the scale factor, curved, rescaled, and rounded by
      // adding 0.5. With scale 255 and gamma 0.4545, 128 becomes about 186.
      return (short)(_sScaleFactor*CorrectIntensity((double)intensity/_sScaleFactor)+0.5);
    }
    public byte CorrectIntensity(byte intensity)
    {
      return (byte)CorrectIntensity((short)intensity);
    }
    public double CorrectIntensity(double intensity)
    {
      // Zero maps straight to zero.
      if (intensity != 0.0)
      {
        return Math.Pow(intensity, CorrectionGamma);
      }
      return 0.0;
    }

    public void SetAmbient(double ambient)
    {
      // Ambient values outside [2/3, 1.5] are ignored without any error.
      if (ambient < 2.0/3.0 || ambient > constAmbientGammaMax)
      {
        return;
      }

      _dAmbientGamma = ambient;
      ChangeCorrections();
    }

    public void SetMaxIntensity(short maxIntensity)
    {
      // The scale factor is a divisor in CorrectIntensity, so zero is rejected and the previous
      // value is kept.
      if (maxIntensity == 0)
      {
        return;
      }

      _sScaleFactor = maxIntensity;
    }

    //Change the monitor's gamma. Limit values is from [0.25 to 4.0]
    public void SetResponseGamma(double gamma)
    {
      if ( gamma < 1.0/constResponseGammaMax || gamma > constResponseGammaMax)
      {
        return;
      }

      _dResponseGamma = gamma;
      ChangeCorrections();
    }
  }//class
}//namespace
