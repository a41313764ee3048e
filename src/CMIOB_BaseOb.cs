using System;

namespace Fendavel.MInfraIS2.Info
{
    /// <summary>
    /// Base class of every object that BasePersistent stores; its public members are saved with
    /// the object.
    /// </summary>
    public class CMIOB_BaseOb
    {
        /// <summary>
        /// Set by the caller; SaveAllCMIOB_Obj deletes the file of a flagged object instead of
        /// saving it.
        /// </summary>
        public bool DeletionPending { get; set; }

        /// <summary>
        /// Set by the caller; GetOldObjects compares it with now.
        /// </summary>
        public DateTime LastModifiedDateTime { get; set; }

        /// <summary>
        /// Readies an object just read from its file for the store.
        /// </summary>
        public void DBInit()
        {
            DeletionPending = false;
        }
    }
}
