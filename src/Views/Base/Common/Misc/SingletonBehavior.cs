using UnityEngine;

namespace Assets.Views.Base.Common.Misc
{
	/// <summary>
	/// A behaviour of which one instance lives at a time, reachable through Instance. A second
	/// instance destroys its own object on Awake. Subclasses hook in through OnAwaking,
	/// OnStarting, OnUpdating and OnDestroying.
	/// </summary>
	public abstract class SingletonBehavior<T> : MonoBehaviour where T : SingletonBehavior<T>
	{
		public static T Instance { get; private set; }

		/// <summary>
		/// False keeps the object over scene loads.
		/// </summary>
		protected virtual bool DestroyOnLoad
		{
			get { return true; }
		}

		protected void Awake()
		{
			if (Instance != null && Instance != this)
			{
				Destroy(gameObject);
				return;
			}

			Instance = (T) this;

			if (!DestroyOnLoad)
				DontDestroyOnLoad(gameObject);

			OnAwaking();
		}

		protected void Start()
		{
			OnStarting();
		}

		protected void Update()
		{
			OnUpdating();
		}

		protected void OnDestroy()
		{
			if (Instance != this) return;

			OnDestroying();
			Instance = null;
		}

		protected virtual void OnAwaking()
		{
		}

		protected virtual void OnStarting()
		{
		}

		protected virtual void OnUpdating()
		{
		}

		protected virtual void OnDestroying()
		{
		}
	}
}
