using System;
using AyaNova.Biz;

namespace AyaNova.Api.ControllerHelpers
{
    public class ApiServerState
    {

        /// <summary>
        /// While the lock is set, every state change is ignored and the server reports itself
        /// closed.
        /// </summary>
        private bool SYSTEM_LOCK;

        //SERVER STATE

        public enum ServerState
        {
            UNKNOWN, Closed, MigrateMode, OpsOnly, Open
        }

        /// <summary>
        /// The server starts closed, with a closed prior state, until something opens it.
        /// </summary>
        private ServerState _currentState = ServerState.Closed;
        private ServerState _priorState = ServerState.Closed;
        private string _reason = String.Empty;
        private string _priorReason = String.Empty;


        internal void SetSystemLock(string reason)
        {
            // The lock reason gets a fixed line appended telling the user to log in as SuperUser.
            string statereason = reason + "\r\nLogin as SuperUser to start evaluation / install license";
            // The state is set before the lock flag, because SetState returns early once the lock
            // is on.
            this.SetState(ServerState.OpsOnly, statereason);
            this.SYSTEM_LOCK = true;
        }
        internal void ClearSystemLock()
        {
            // The flag is cleared first so that the following SetState call is not ignored.
            this.SYSTEM_LOCK = false;
            this.SetState(ApiServerState.ServerState.Open, "");
        }

        public void SetState(ServerState newState, string reason)
        {
            if (this.SYSTEM_LOCK)
                return;

            // The reason is updated even when the state does not change, so the same state can be
            // set again with a new reason.
            string currentReason = _reason;
            _reason = reason;
            if (newState == _currentState)
                return;//no change


            //Save current state as the prior state and set new one
            _priorState = _currentState;
            // The prior reason is the one in force before this call, so ResumePriorState brings
            // back the matching pair.
            _priorReason = currentReason;
            _currentState = newState;
        }

        public ServerState GetState()
        {
            return _currentState;
        }
        public string Reason
        {
            get
            {
                // An open server has no reason; any other state returns the reason in double
                // quotes.
                if (_currentState == ServerState.Open)
                    return "";
                else
                    return "\"" + _reason + "\"";
            }
        }

        public ApiErrorCode ApiErrorCode
        {
            get
            {
                switch (_currentState)
                {
                    case ServerState.Open:
                        // Callers must check IsOpen first, because an open server has no error
                        // code and this throws.
                        throw new NotSupportedException("ApiServerState:ApiErrorCode - No error code is associated with server state OPEN");
                    case ServerState.OpsOnly:
                        return ApiErrorCode.API_OPS_ONLY;
                    case ServerState.MigrateMode:
                        return ApiErrorCode.API_MIGRATE_MODE;
                    case ServerState.Closed:
                        return ApiErrorCode.API_CLOSED;
                    default:   //ServerState.Unknown
                        throw new NotSupportedException("ApiServerState:ApiErrorCode - No error code is associated with server state UNKNOWN");
                }
            }
        }


        public void SetOpsOnly(string reason)
        {
            if (this.SYSTEM_LOCK)
                return;
            this.SetState(ServerState.OpsOnly, reason);
        }

        /// <summary>
        /// Set server to closed state
        /// </summary>
        public void SetClosed(string reason)
        {
            if (this.SYSTEM_LOCK)
                return;
            this.SetState(ServerState.Closed, reason);
        }

        /// <summary>
        /// Set server to Open state
        /// </summary>
        public void SetOpen()
        {
            if (this.SYSTEM_LOCK)
                return;
            this.SetState(ServerState.Open, String.Empty);
        }

        /// <summary>
        /// Resume to the state prior to the last state change
        /// </summary>
        public void ResumePriorState()
        {
            if (this.SYSTEM_LOCK)
                return;
            // Only one level of history is kept: resuming swaps the current and prior states, so
            // calling it twice returns to where it started.
            this.SetState(_priorState, _priorReason);
        }

        /// <summary>
        /// True if server is running and is waiting for local ops
        /// </summary>
        public bool IsOpsOnly
        {
            get { return _currentState == ServerState.OpsOnly && !this.SYSTEM_LOCK; }
        }


        /// <summary>
        /// True if server is running but is waiting for operations requiring migration mode
        /// </summary>
        public bool IsMigrateMode
        {
            get { return _currentState == ServerState.MigrateMode && !this.SYSTEM_LOCK; }
        }

        /// <summary>
        /// True if server is open
        /// </summary>
        public bool IsOpen
        {
            // MigrateMode and UNKNOWN also count as open here; only Closed, OpsOnly or the lock
            // count as not open.
            get { return (_currentState != ServerState.Closed && _currentState != ServerState.OpsOnly && !this.SYSTEM_LOCK); }
        }

        /// <summary>
        /// True if server is in closed state
        /// </summary>
        public bool IsClosed
        {
            // The lock counts as closed even though the stored state is OpsOnly.
            get { return _currentState == ServerState.Closed || this.SYSTEM_LOCK; }
        }

        /// <summary>
        /// True if server is in system locked state, server wide lock such as popup messages in client can't be missed
        /// this also overrides any setting to OPEN as well as makes setState calls ignored
        /// </summary>
        /// <value></value>
        public bool IsSystemLocked
        {
            get { return this.SYSTEM_LOCK; }
        }


    }//eoc
}//eons
