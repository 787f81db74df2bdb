/*
 * Holds the default camera's contract name as a string constant.
 */
using Prinetix.GelMan.ViewModels;
namespace Prinetix.GelMan.ViewModels
{
    internal class ExportInterfaceNames
    {
        internal const string DefaultCamera = "Prinetix.GelMan.ViewModels.CameraService.DefaultCamera";
    }
}
