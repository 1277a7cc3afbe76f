namespace com.quadaro.commons
{
    /// <summary>
    /// The strength levels of a password, in rising order.
    /// </summary>
    public enum PasswordStrength
    {
        /// <summary>
        /// The generated JavaScript returns these as integers, so NOT_RATED must stay 0.
        /// </summary>
        NOT_RATED = 0,
        WEAK,
        MEDIUM,
        STRONG,
        BEST
    }
}
