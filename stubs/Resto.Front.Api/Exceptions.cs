// Stand-in for the iiko Front API V7 (Resto.Front.Api): only the members the plug-in calls.
namespace Resto.Front.Api.Exceptions
{
    using System;

    /// <summary>A payment action failed; iikoFront shows the message and cancels the action.</summary>
    public class PaymentActionFailedException : Exception
    {
        /// <summary>Creates the exception.</summary>
        public PaymentActionFailedException(string message) : base(message) { }
    }

    /// <summary>The entity is being edited elsewhere.</summary>
    public class EntityAlreadyInUseException : Exception
    {
        /// <summary>Creates the exception.</summary>
        public EntityAlreadyInUseException(string message) : base(message) { }
    }

    /// <summary>The entity was changed since it was read.</summary>
    public class EntityModifiedException : Exception
    {
        /// <summary>Creates the exception.</summary>
        public EntityModifiedException(string message) : base(message) { }
    }

    /// <summary>The entity does not exist.</summary>
    public class EntityNotFoundException : Exception
    {
        /// <summary>Creates the exception.</summary>
        public EntityNotFoundException(string message) : base(message) { }
    }

    /// <summary>Authentication failed (e.g. an unknown PIN).</summary>
    public class AuthenticationException : Exception
    {
        /// <summary>Creates the exception.</summary>
        public AuthenticationException(string message) : base(message) { }
    }
}
