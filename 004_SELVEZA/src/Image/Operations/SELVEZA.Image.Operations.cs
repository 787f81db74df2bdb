/*
 * Declares a red/green/blue channel selector and a statistics contract. Each of its five methods
 * reduces the pixels of an image inside a rectangle to one number: a sum, mean, standard deviation
 * or median as a double, or the largest intensity as an int.
 */
namespace SELVEZA.Image.Operations
{
    public enum ExtractionChannel
    {
        Red,
        Green,
        Blue
    }
    public interface IImageStatistics
    {
        double GetTotalSum(SELVEZA.Image.IImage image, System.Drawing.Rectangle roi);
        double GetAverage(SELVEZA.Image.IImage image, System.Drawing.Rectangle roi);
        double GetStdDeviation(SELVEZA.Image.IImage image, System.Drawing.Rectangle roi);
        double GetMedian(SELVEZA.Image.IImage image, System.Drawing.Rectangle roi);
        int GetPixelIntensityMax(SELVEZA.Image.IImage image, System.Drawing.Rectangle roi);
    }
}
