using System.Collections.Generic;

namespace htp3.util
{
	public static class ArrayUtility
	{
		//! true when both arrays hold equal elements in the same order, or both are null
		public static bool Compare<T>(T[] a, T[] b)
		{
			if (a == null || b == null) return a == b;
			if (a.Length != b.Length) return false;
			for (int i = 0; i < a.Length; i++)
				if (!EqualityComparer<T>.Default.Equals(a[i], b[i]))
					return false;
			return true;
		}
	}
}
