namespace Dormelia.Utils
{
	public class PacketEncoder
	{
		/// <summary>
		/// Gives a new array holding the bytes in reverse order.
		/// </summary>
		public static byte[] ReverseBytes(byte[] Data)
		{
			byte[] array = new byte[Data.Length];
			for (int i = 0; i < Data.Length; i++)
			{
				array[i] = Data[Data.Length - 1 - i];
			}
			return array;
		}
	}
}
