/*
 * Declares a single method that takes an Action to run.
 */
using System;

namespace VelbeTro
{
	public interface IRunner
	{
		void Run (Action action);
	}
}
