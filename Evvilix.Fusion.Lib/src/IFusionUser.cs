namespace Evvilix.Fusion.Lib
{
    /// <summary>
    ///     IUser
    /// </summary>
    public interface IFusionUser
    {
        /// <summary>
        ///     The user Id
        /// </summary>
        string UserId { get; }

        /// <summary>
        ///     Fullname
        /// </summary>
        string Fullname { get; }

        /// <summary>
        /// Contact address of the user.
        /// </summary>
        string Email { get; }


        /// <summary>
        ///     Roles delimtted by ;
        /// </summary>
        string Roles { get; }

        /// <summary>
        ///     Homepath of the user
        /// </summary>
        string Homepath { get; }
    }
}
