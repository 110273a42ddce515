namespace Mimerex.RestApi.Exceptions
{
    // The errors a call ends with; CustomExceptionFilter turns each into its HTTP status
    // (400, 404, 403, 409) with the message in the body.

    public class BadRequestException : Exception
    {
        public BadRequestException() { }

        public BadRequestException(string message) : base(message) { }

        public BadRequestException(string message, Exception inner) : base(message, inner) { }
    }

    public class NotFoundException : Exception
    {
        public NotFoundException() { }

        public NotFoundException(string message) : base(message) { }

        public NotFoundException(string message, Exception inner) : base(message, inner) { }
    }

    public class ForbiddenException : Exception
    {
        public ForbiddenException() { }

        public ForbiddenException(string message) : base(message) { }

        public ForbiddenException(string message, Exception inner) : base(message, inner) { }
    }

    public class ConflictException : Exception
    {
        public ConflictException() { }

        public ConflictException(string message) : base(message) { }

        public ConflictException(string message, Exception inner) : base(message, inner) { }
    }
}

namespace Mimerex.RestApi.Exceptions
{
    /// <summary>
    /// A filter that names what the queried data does not have; answered as a bad request.
    /// </summary>
    public class InvalidFilterException : BadRequestException
    {
        public InvalidFilterException(string message) : base(message) { }
    }
}
