namespace Fenrotor.Machine
{
    using System;

    /// <summary>
    /// The operations a learner or a model supports.
    /// </summary>
    [Flags]
    public enum SupportedMethodFlag
    {
        /// <summary>
        /// Query and Chat.
        /// </summary>
        TextClassification = 1,
        /// <summary>
        /// Embed.
        /// </summary>
        TextEmbedding = 2
    }

    /// <summary>
    /// Outcome of a request. Codes below 100 are approved.
    /// </summary>
    public enum ResponseCodeType
    {
        /// <summary>
        /// The service answered.
        /// </summary>
        Success = 1,
        /// <summary>
        /// The service answered with no result.
        /// </summary>
        Empty = 2,
        /// <summary>
        /// The input is longer than the model takes.
        /// </summary>
        ExceedLimits = 100,
        /// <summary>
        /// The service refused the request or failed.
        /// </summary>
        RemoteError = 200,
        /// <summary>
        /// The request failed here, before or after the call.
        /// </summary>
        LocalError = 300
    }

    /// <summary>
    /// Who speaks a prompt in a conversation.
    /// </summary>
    public enum RoleType
    {
        System,
        User,
        Bot
    }
}
