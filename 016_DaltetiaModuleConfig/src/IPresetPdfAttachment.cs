using Daltetia.IO;
using System;
using System.Threading.Tasks;

namespace Daltetia.ModuleConfig
{
    /// <summary>
    /// represents attachment of a pdf document to a preset provisional
    /// </summary>
    public interface IPresetPdfAttachment
    {
        /// <summary>
        /// user display title for attachment provisional item
        /// </summary>
        string Title { get; }
        
        /// <summary>
        /// save the pdf to a provisioning folder.  this method is typically used for temporary viewing of a document where as the work is important to persist 
        /// and that it now be treated as a provisional item
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        Task SaveTo(String filePath);
    }
}
