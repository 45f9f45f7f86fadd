namespace Sylelin.GenericDevice.AutoConfiguration
{
    using System;

    /// <summary>
    /// The Code Contracts calls of this namespace without the ccrewrite step: System.Diagnostics.Contracts.Contract.Requires&lt;TException&gt;
    /// throws even when its condition holds unless the assembly is rewritten. Preconditions and invariants are checked where
    /// they are written; postconditions (Ensures) can only be checked by a rewriter and are not checked.
    /// </summary>
    internal static class Contract
    {
        public static void Requires<TException>(bool condition)
            where TException : Exception
        {
            Requires<TException>(condition, null);
        }

        public static void Requires<TException>(bool condition, string userMessage)
            where TException : Exception
        {
            if (!condition)
            {
                throw (TException)Activator.CreateInstance(typeof(TException), userMessage ?? "Precondition failed");
            }
        }

        public static void Ensures(bool condition)
        {
        }

        public static T Result<T>()
        {
            return default(T);
        }

        public static void Invariant(bool condition)
        {
            if (!condition)
            {
                throw new InvalidOperationException("Invariant failed");
            }
        }
    }
}
