/*
 * Reads dropped local files into data URLs with the browser's FileReader, one reader per file, and
 * completes an Await once every file has finished. ReadLocalFilesAw gives each file the caller's
 * callback plus a shared countdown. UploadOneAw calls that callback with the file and its data URL
 * on onloadend and then ticks the countdown, while a read error is reported and thrown into the
 * Await. LocalFile, LReaderEvent and LocalReader only describe the shape of those browser objects.
 */
using PnxCommon;
using PnxRetro;
using System;
using System.Collections.Generic;
using System.Html;
using System.Runtime.CompilerServices;

namespace ZendeNex
{
    public class DropFileManager
    {
        // http://stackoverflow.com/questions/13403783/upload-files-form-builder-with-file-api
        public void ReadLocalFilesAw(Await awp, List<LocalFile> files, Action<LocalFile, string> fn) {
            // The counter is shared by every file in this call, so awp completes only after the
            // last reader's onloadend; an empty list completes it at once.
            int uploadCnt = files.Count;
            if (uploadCnt == 0) awp.Done();
            foreach (var ifile in files) {
                UploadOneAw(awp, ifile, fn, delegate() { if (--uploadCnt <= 0) awp.Done(); });
            }
        }
        private void UploadOneAw(Await awp, LocalFile file, Action<LocalFile, string> fn, Action loaded) {
            var reader = (LocalReader)Script.Literal("new FileReader()");
            // Codes 1 to 5 pick a message, naming the file where the text does; any other code
            // leaves the message empty. The error is both shown through Inform and thrown into
            // awp.
            reader.onerror = (e) => {
                var err = (int)Script.Literal("{0}.error.code", e.target);
                var emess = "";
                switch (err) {
                    case 1:
                        emess = file.name + " not found.";
                        break;
                    case 2:
                        emess = file.name + " has changed on disk, please re-try.";
                        break;
                    case 3:
                        emess = "Upload cancelled.";
                        break;
                    case 4:
                        emess = "Cannot read " + file.name + ".";
                        break;
                    case 5:
                        emess = "File too large for browser to upload.";
                        break;
                }
                Inform.Error("Error reading local file: {0}", emess);
                var ex = LocalExceptions.Error("Ajax Load Error", emess, "DropFileManager.UploadOneAw");
                awp.ThrowEx(ex);
            };
            // onloadend follows both a finished and a failed read, so loaded() is called for every
            // file either way.
            reader.onloadend = delegate(LReaderEvent e) {
                if (fn != null) fn(file, (string)Script.Literal("{0}.result", e.target));
                loaded();
            };
            reader.readAsDataURL(file);
        }
    }
    public abstract class LocalFile
    {
        public string lastModifiedDate;
        public string name;
        public int size;
        public string type;
    }
    public abstract class LReaderEvent
    {
        public object target;
    }
    public abstract class LocalReader
    {
        public Action<LReaderEvent> onerror;
        public Action<LReaderEvent> onloadend;
        public void readAsDataURL(LocalFile file) { }
    }
}
