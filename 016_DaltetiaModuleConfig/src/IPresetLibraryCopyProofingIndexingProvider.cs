using System;
using System.Threading.Tasks;

namespace Daltetia.ModuleConfig
{
    /// <summary>
    /// generates necessary entities in db related to secure delivery and repeatable configuration of being able to 
    /// configure devices remotely without the people having hardware or files to deliver
    /// it manages:
    /// workflow, number_tracking tables
    /// </summary>
    public interface IPresetLibraryCopyProofingIndexingProvider
    {
        /// <summary>
        /// raised as a status changes related to the internal processing
        /// </summary>
        event EventHandler<ProgressEventArgs> Progress;
        /// <summary>
        /// writes all required info to db and executes lengthy process of looking up settings for presets missing them 
        /// and creating a step of the process for every result returned
        /// </summary>
        /// <param name="manuscript"></param>
        /// <returns></returns>
        Task Execute(IPresetLibraryManuscript manuscript);
    }
}
