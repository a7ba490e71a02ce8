using System;

namespace Offers
{
    /// <summary>
    /// Network reward interface.
    /// </summary>
    public interface IReward
    {
        /// <summary>
        /// Gets the identifier of the reward item
        /// </summary>
        /// <value>The identifier.</value>
        string Identifier{ get;}
        /// <summary>
        /// Is reward fixed in amount?
        /// </summary>
        /// <value><c>true</c> if this instance is dynamic; otherwise, <c>false</c>.</value>
        bool IsDynamic { get;}
        /// <summary>
        /// Gets amount of reward
        /// </summary>
        /// <value>The amount.</value>
        int Amount { get; }
        /// <summary>
        /// Gets the value of the reward.
        /// Can be either GameObject, Icon or something else generic. Object may be specified in future.
        /// </summary>
        /// <value>The value.</value>
        object Value { get;}
    }
}
