using TaskDialogInterop;

namespace Prinetix.GelMan.ViewModels
{
    /// <summary>
    /// The dialogs the gallery document manager asks of its view.
    /// </summary>
    public interface IDialogProvider
    {
        bool UserSelectsFileToOpen(out string filePath);

        bool UserSelectsNewFilePath(string oldFilePath, out string newFilePath);

        void ErrorMessage(string msg);

        bool QueryCloseModifiedDocument(ImageViewModel document);

        TaskDialogResult QuerySaveModifiedDocument(ImageViewModel document);

        bool QueryCloseApplicationWhenDocumentsModified();
    }
}
