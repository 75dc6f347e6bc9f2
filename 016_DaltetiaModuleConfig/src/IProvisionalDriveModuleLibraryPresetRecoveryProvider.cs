using System;
using System.Linq;
using System.Windows.Media.Converters;

namespace Daltetia.ModuleConfig
{
    //Provides the base tier of a recovery process to work on a provisional preset.  Allowing active modification through idisposable patteren 
    //each implementation must provide the proper CommitWork() and DeleteWork() procedure for driver..for example there is nexter 4x4 6x6 and 4-way
    //they each work with driver differntly so each will each be required to land the committed work to disk so that when the 
    //ui feeds off recovery info the driver conveys it appropriately. 
    //
    //Provides functionality to save preset once modified to permanent library store.  this can also leave it provisional, doesnt matter
    //because just because its provisional doesnt mean its temporary, changed, outdated or wrong.  Secondly because I dont want ot tie
    //to a transactional framework like entity framework which fears committing due to the ramifications a failed save would incur.
    //
    //this allows for the same transactional behavior discrimination as all other editing and patterns used so far.  Furthermore it allows
    //for the registry settings to exist in a temporary location between editing and comiting an preset.  It solves -- Remember the Entity 
    //framework traces.poco's. updatesettings (with ppt support) but then you have to set the headerblock guy, you have exporting 
    //eq settings which you dont want to happen, and deleting records from the history of all the preset settings
    //which could be a mess, whereas reverting something provisional does not typically necessitate the same testing and attention to 
    //undesirable effects of the original work not involved current change in transaction.
    //
    //Because it should be used in conjunction with an IontinuePreset provisional Action.  At the time of user intent.  The current state should be
    //swiched to provisional state with a confirmation imediatly presented.

    public interface IProvisionalDriveModuleLibraryPresetRecoveryProvider
    {
        /// <summary>
        /// True when the provisional preset differs from its loaded state, which tells the caller
        /// whether Store or Commit is needed before the work is dropped.
        /// </summary>
        bool IsAltered { get; }

        //the updatedon column from hardwareregistrysettings is in this preset (permanentlibrarystore.db) to preset.  its where we grab it.
        //also when we pull out modules argument in driver.addprovisionalrepositoryclient() to associate a PC to provisional preset
        DateTime UpdatedOn { get; }

        //represents entire database info
        IDriveModuleLibraryPreset Preset { get; }

        //public permanentlibrarystore.db if it doesnt overwrites existing
        void Store();

        /// <summary>
        /// Commits the provisional work, leaving the preset in the permanent library store; each
        /// implementation writes it to disk in the form its driver expects.
        /// </summary>
        void Commit();

        //totally delete, save it, the file very existence
        void Delete();

    }

}
