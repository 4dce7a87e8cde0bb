using System;

namespace pellaNo.Objects
{
	/// <summary>
	/// A plain (non-component) object made once, on first use, and shared: gtSingleton&lt;T&gt;.Instance.
	/// </summary>
	public class gtSingleton<T> where T : class
	{
		static T instance;

		public static T Instance
		{
			get
			{
				if (instance == null)
				{
					instance = (T)Activator.CreateInstance(typeof(T), true);
				}

				return instance;
			}
		}
	}
}
