/*
 * Holds a Java home path and VM arguments; ArgsArray returns an empty array instead of null.
 */
using System;

namespace LUCSharp
{
	public class NIMLUConfig
	{
		public string JavaHome { get; set; }
		string[] argsArray;
		public string[] ArgsArray
		{ 
			get 
			{
				if (argsArray == null)
				{
					argsArray = new String[0];
				}
				return argsArray;
			}
			set { argsArray = value; }
		}
	}
}
