using System;

namespace allalor.common.locking
{
    /// <summary>
    /// A lock held through a token: only the token that took it can release it.
    /// </summary>
    public class SafeLock
    {
        private readonly object _sync = new object();
        private string _token;

        public bool IsLocked
        {
            get { lock (_sync) return _token != null; }
        }

        /// <summary>Takes the lock and returns its token; throws if it is already held.</summary>
        public string Lock()
        {
            lock (_sync)
            {
                if (_token != null)
                    throw new InvalidOperationException("Lock already held.");
                _token = Guid.NewGuid().ToString();
                return _token;
            }
        }

        public void Unlock(string token)
        {
            lock (_sync)
            {
                if (_token != token)
                    throw new InvalidOperationException("Lock is not held by this token.");
                _token = null;
            }
        }
    }
}
