namespace Fenrotor.Machine
{
    /// <summary>
    /// A model offered by a learner.
    /// </summary>
    public class Model
    {
        /// <summary>
        /// The name a request uses to pick this model.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The most tokens the model takes.
        /// </summary>
        public int MaxLength { get; set; }

        /// <summary>
        /// True for the model used when a request names none (one per method).
        /// </summary>
        public bool Default { get; set; }

        /// <summary>
        /// The methods this model serves.
        /// </summary>
        public SupportedMethodFlag SupportedMethods { get; set; }
    }
}
