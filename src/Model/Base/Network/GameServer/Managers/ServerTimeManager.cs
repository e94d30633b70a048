using System;

namespace Assets.Model.Base.Network.GameServer.Managers
{
    /// <summary>
    /// Extrapolates server time from the last value the server sent, using the local tick counter.
    /// </summary>
    public class ServerTimeManager
    {
        private DateTime _lastServerTime;
        private int _lastTickCount;
        private readonly object _lock = new object();

        public DateTime UtcNow
        {
            get
            {
                lock (_lock)
                {
                    // Reading before the first server time has been set throws.
                    if (_lastServerTime == default(DateTime))
                    {
                        throw new InvalidOperationException("ServerTime is not initialized");
                    }
                    int now = Environment.TickCount;
                    // Handles Environment.TickCount wrapping from int.MaxValue to int.MinValue, so
                    // the elapsed time stays positive.
                    int diff = now < _lastTickCount
                        ? (now - int.MinValue) + (int.MaxValue - _lastTickCount)
                        : now - _lastTickCount;
                    return _lastServerTime + TimeSpan.FromMilliseconds(diff);
                }
            }
            set
            {
                lock (_lock)
                {
                    //lags up to [max int] milliseconds are supported
                    _lastServerTime = value;
                    _lastTickCount = Environment.TickCount;
                }
            }
        }
    }
}
