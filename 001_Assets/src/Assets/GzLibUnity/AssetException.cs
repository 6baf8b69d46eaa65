using System;

namespace Priratix
{
	/// <summary>
	/// アセットの読み込みに関する例外.
	/// </summary>
	public class AssetException : Exception
	{
		public AssetException(string message)
			: base(message)
		{
		}
	}
}
