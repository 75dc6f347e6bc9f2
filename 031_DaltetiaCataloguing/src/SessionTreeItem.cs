using System;
using LiteDB;
using Prism.Mvvm;

namespace Daltetia.Cataloguing
{
    /// <summary>
    /// An entry of the session catalogue tree (a session or a folder). The items are stored in the
    /// catalogue's "session" collection, keyed by Id; renames raise PropertyChanged for Name.
    /// </summary>
    public class SessionTreeItem : BindableBase
    {
        private string _name;

        public Guid Id { get; set; }

        public virtual string Name
        {
            get => _name;
            set => SetProperty(ref _name, value);
        }

        /// <summary>
        /// The folder holding this item, or null at the root. It is a runtime link only: it is not
        /// stored and is rebuilt after the tree is loaded.
        /// </summary>
        [BsonIgnore]
        public SessionFolder ParentFolder { get; set; }
    }
}
