/*
 * Loads the internal Res_msg class by name, throwing if it is absent, and requires each of its
 * static non-public string properties, exactly 23, to hold non-empty text.
 */
using System;
using System.Reflection;
using CS_RemoteTool;
using Xunit;

namespace Tests
{
	public class Res_msgTests
	{
		[Fact]
		public void EveryMessageHasText()
		{
			Type res = typeof(ExcelMyWrapClass).Assembly.GetType("CS_RemoteTool.Res_msg", true);
			int count = 0;
			foreach (PropertyInfo p in res.GetProperties(BindingFlags.Static | BindingFlags.NonPublic))
			{
				if (p.PropertyType == typeof(string))
				{
					Assert.False(string.IsNullOrEmpty((string)p.GetValue(null)), p.Name);
					count++;
				}
			}
			Assert.Equal(23, count);
		}
	}
}
