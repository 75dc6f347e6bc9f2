/*
 * Sorts the paths of a dropped file list into approved and rejected entries and reports which mix
 * occurred. A path counts as approved when a FileInfo can be built from it, which checks the
 * path's form but not whether the file exists. When construction fails, the exception is kept with
 * the rejected path.
 */
namespace Daltetia.Host.Infrastructure.Providers {

    using GongSolutions.Wpf.DragDrop;

    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Windows;
    using System.ComponentModel.Composition;

    [Export(typeof(IFileDropListAuthorizationFilterProvider))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class FileDropListAuthorisationFilterProvider
        : IFileDropListAuthorizationFilterProvider {

        private class Result : IFileDropListAuthorizationResult {

            public FileDropListAuthorizationSummary State { get; }

            public IReadOnlyList<FileInfo> ApprovedIFiles { get; }

            public IReadOnlyList<IFileDropListRepudiatedFile> RepudiatedFiles { get; }

            internal Result(
                FileDropListAuthorizationSummary state,
                    IReadOnlyList<FileInfo> approvedIFiles,
                        IReadOnlyList<IFileDropListRepudiatedFile> repudiatedFiles
                            ) {

                this.State = state; 
                this.ApprovedIFiles = approvedIFiles;
                this.RepudiatedFiles = repudiatedFiles;
            }
        }

        private class RepudiatedItem : IFileDropListRepudiatedFile {

            public String FullName { get; }
            public Exception Reason { get; }

            internal RepudiatedItem(
                String fullName,
                Exception reason) {

                this.FullName = fullName;
                this.Reason = reason;
            }
        }


        public IFileDropListAuthorizationResult Parse(IDropInfo payload){
            
            var dataObject = payload.Data as DataObject;

            // A payload that is not a DataObject, or that holds no file drop list, returns a
            // result with both lists null.
            if (dataObject == null) {
                return new Result(FileDropListAuthorizationSummary.DataObjectExpected, null, null);
            }

            if (!dataObject.ContainsFileDropList()) {
                return new Result(FileDropListAuthorizationSummary.NoFilesDropped, null, null);
            }

            var files = dataObject.GetFileDropList();

            var approved = new List<FileInfo>();
            var repudiated = new List<RepudiatedItem>();

            foreach (var file in files) {

                try {
                    var info = new FileInfo(file);
                    approved.Add(info);
                }
                catch (Exception ex) {
                    repudiated.Add(new RepudiatedItem(file, ex));
                }
            }

            // Each outcome sets a bit, approved 1 and rejected 2, so the sum selects the summary.
            // Three good paths give 1; one good and one bad path give 3. An empty file drop list
            // leaves 0 and reaches the default branch, which throws.
            var all = 0
                ;

            all += approved.Any() ? 1 : 0;
            all += repudiated.Any() ? 2 : 0;

            switch (all) {

                case 1:
                    // Only the lists that apply are filled; the other one is null rather than
                    // empty, so callers must check State or null before reading them.
                    return new Result(FileDropListAuthorizationSummary.AllApproved, approved, null);

                case 2:
                    return new Result(FileDropListAuthorizationSummary.AllRepudiated, null, repudiated);

                case 3:
                    return new Result(FileDropListAuthorizationSummary.ApprovedAndRepudiated, approved, repudiated);
                    
                default:
                    throw new InvalidOperationException();
            }
        }
    }
}
