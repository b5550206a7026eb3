/*
 * Hands out increasing uint IDs starting at 1, with a lock so concurrent callers don't receive the
 * same value.
 */
namespace Crestron.Logos.SplusObjects
{
	public static class DirectSocketIdClass
	{
		private static uint nextDirectSocketId = 0u;
		      private static object idLock = new object();
		      
		public static uint GetNextDirectSocketId()
		{
			uint Id;
			lock(idLock)
			{
				DirectSocketIdClass.nextDirectSocketId = DirectSocketIdClass.nextDirectSocketId + 1u;
				// Read inside the lock so each call returns the value it produced itself; in an
				// unchecked context the counter wraps from 4294967295 to 0.
				Id = DirectSocketIdClass.nextDirectSocketId;
			}
			return Id;
		}
	}
}
