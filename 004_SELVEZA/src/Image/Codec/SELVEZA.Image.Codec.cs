/*
 * Declares the codec contract. Image header details are read from a stream, a managed byte array
 * or a raw pointer, and pixels are decoded from the same three sources into an IImage the caller
 * supplies. Encoding an image returns a byte array.
 */
namespace SELVEZA.Image.Codec
{
    internal interface IImageCodec
    {
        SELVEZA.Image.ImageInfo ReadImageInfo(System.IO.Stream imageStream);
        SELVEZA.Image.ImageInfo ReadImageInfo(byte[] imageBuffer);
        SELVEZA.Image.ImageInfo ReadImageInfo(System.IntPtr imageBuffer);
        byte[] Encode(SELVEZA.Image.IImage image);
        void Decode(System.IO.Stream imageStream, SELVEZA.Image.IImage image);
        void Decode(byte[] imageBuffer, SELVEZA.Image.IImage image);
        void Decode(System.IntPtr imageBuffer, SELVEZA.Image.IImage image);
    }
}
