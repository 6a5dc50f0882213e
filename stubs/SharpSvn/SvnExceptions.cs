// Stands in for the SharpSvn package and hands on to the svn command line client.
// SvnExceptions: what a failed svn run becomes. svn prints its error chain on stderr, one
// "svn: E155007: text" (or "svn: warning: W155007: text") line per error, outermost first;
// the first line gives the exception, the following lines its InnerException chain.

using System;
using System.Collections.Generic;

namespace SharpSvn
{
    public class SvnException : Exception
    {
        internal SvnException(string message, int subversionErrorCode, Exception inner)
            : base(message, inner)
        {
            SubversionErrorCode = subversionErrorCode;
        }

        /// <summary>The number svn printed (E155007 gives 155007); 0 when svn printed none.</summary>
        public int SubversionErrorCode { get; private set; }

        /// <summary>
        /// Builds the exception for the error lines from index 'first' on. Disk full anywhere in
        /// the chain wins, so that callers can react to it.
        /// </summary>
        internal static SvnException FromErrors(IList<KeyValuePair<int, string>> errors, int first)
        {
            if (first >= errors.Count)
            {
                return null;
            }
            if (first == 0)
            {
                for (int i = 0; i < errors.Count; i++)
                {
                    if (IsDiskFull(errors[i].Key))
                    {
                        return new SvnDiskFullException(errors[i].Value, errors[i].Key, FromErrors(errors, i + 1));
                    }
                }
            }
            int code = errors[first].Key;
            string message = errors[first].Value;
            Exception inner = FromErrors(errors, first + 1);
            switch (code)
            {
                case (int)SvnErrorCode.SVN_ERR_WC_OBSTRUCTED_UPDATE:
                case (int)SvnErrorCode.SVN_ERR_WC_PATH_UNEXPECTED_STATUS:
                    return new SvnObstructedUpdateException(message, code, inner);
                case (int)SvnErrorCode.SVN_ERR_WC_PATH_NOT_FOUND:
                    return new SvnWorkingCopyPathNotFoundException(message, code, inner);
                case (int)SvnErrorCode.SVN_ERR_ENTRY_NOT_FOUND:
                case (int)SvnErrorCode.SVN_ERR_ILLEGAL_TARGET:
                    return new SvnEntryNotFoundException(message, code, inner);
                case (int)SvnErrorCode.SVN_ERR_NODE_UNKNOWN_KIND:
                case (int)SvnErrorCode.SVN_ERR_NODE_UNEXPECTED_KIND:
                case (int)SvnErrorCode.SVN_ERR_WC_NOT_WORKING_COPY:
                case (int)SvnErrorCode.SVN_ERR_WC_NOT_FILE:
                    return new SvnInvalidNodeKindException(message, code, inner);
            }
            if (code >= 160000 && code < 165000)
            {
                return new SvnFileSystemException(message, code, inner);
            }
            return new SvnException(message, code, inner);
        }

        // ENOSPC as svn prints it on Linux; ERROR_HANDLE_DISK_FULL and ERROR_DISK_FULL as APR
        // numbers them on Windows (720000 + Win32 code).
        private static bool IsDiskFull(int code)
        {
            return code == 28 || code == 720039 || code == 720112;
        }
    }

    public class SvnObstructedUpdateException : SvnException
    {
        internal SvnObstructedUpdateException(string message, int code, Exception inner) : base(message, code, inner) { }
    }

    public class SvnWorkingCopyPathNotFoundException : SvnException
    {
        internal SvnWorkingCopyPathNotFoundException(string message, int code, Exception inner) : base(message, code, inner) { }
    }

    public class SvnEntryNotFoundException : SvnException
    {
        internal SvnEntryNotFoundException(string message, int code, Exception inner) : base(message, code, inner) { }
    }

    public class SvnInvalidNodeKindException : SvnException
    {
        internal SvnInvalidNodeKindException(string message, int code, Exception inner) : base(message, code, inner) { }
    }

    public class SvnDiskFullException : SvnException
    {
        internal SvnDiskFullException(string message, int code, Exception inner) : base(message, code, inner) { }
    }

    public class SvnFileSystemException : SvnException
    {
        internal SvnFileSystemException(string message, int code, Exception inner) : base(message, code, inner) { }
    }
}
