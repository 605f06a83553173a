/*
 * Spaces calls evenly: Increment starts a wait of time / nbQueries, and Tick counts it down,
 * returning true only once the wait has run out.
 */
namespace CalteRia.Networking
{
	// Rate Limiter
	public class RateLimiter
	{
		private float _timer;
		private float _delayBetweenCalls;

		public RateLimiter(int nbQueries, float time)
		{
			_delayBetweenCalls = time / nbQueries;
		}

		public bool Ready
		{
			get
			{
				return _timer <= 0;
			}
		}

		public bool Tick(float deltaTime)
		{
			if(_timer > 0)
			{
				// Timeout:
				_timer -= deltaTime;
				return false;
			}

			return true;
		}

		public void Increment()
		{
			_timer = _delayBetweenCalls;
		}
	}
}
