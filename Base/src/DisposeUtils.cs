namespace Base
{
	public static class DisposeUtils
	{
		/// <summary>
		/// Called from finalizers: notes an object that was collected without Dispose.
		/// </summary>
		public static void LogUndisposed(object obj)
		{
			Logger.DLog("{0} was not disposed", obj.GetType().Name);
		}
	}
}
