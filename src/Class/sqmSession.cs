/*
 * Holds a session id with its login time and a sliding expiry, which the loader's Status compares
 * against the clock.
 */
using System;

namespace Day2Checking.Class
{
    public class sqmSession
    {
        public sqmSession(string sessionId, DateTime loginTime)
        {
            this.SessionId = sessionId;
            this._loginTime = loginTime;
            _expired = loginTime.AddMinutes(30);
        }

        /// <summary>
        /// Serves as the deserialization template; Expired keeps its default minimum, so such a
        /// session reads as timed out until Expired is set.
        /// </summary>
        public sqmSession()
        {

        }

        public void Active()
        {
            // A blank id leaves the expiry untouched.
            if (!string.IsNullOrWhiteSpace(this.SessionId))
            {
                _expired = DateTime.Now.AddMinutes(30);
            }
        }

        public string SessionId { get; set; }

        private DateTime _loginTime;

        public DateTime LoginTime
        {
            get { return _loginTime; }
            set { _loginTime = value; }
        }

        private DateTime _expired;

        public DateTime Expired
        {
            get { return _expired; }
            set { _expired = value; }
        }
    }
}
