namespace Fenrotor.Business.Fenrotor.ZenvaRel
{
    /// <summary>
    /// Operation Type: Add/Edit/Delete
    /// </summary>
    public enum OperationType
    {
        /// <summary>
        /// Gets Addig Operation Type: 1
        /// </summary>
        Add = 1,
        
        /// <summary>
        /// Gets Editing Operation Type: 2
        /// </summary>
        Edit = 2,
        
        /// <summary>
        /// Gets Deleting Operation Type: 3
        /// </summary>
        Delete = 3
    }
}
