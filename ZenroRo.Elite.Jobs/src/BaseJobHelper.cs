/*
 * Writes device timing statistics and formatted exception text to a Hangfire job's console; both
 * helpers are stateless and touch only the context they are given.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Hangfire.Console;
using Hangfire.Server;
using MathNet.Numerics.Statistics;

namespace ZenroRo.Elite.Jobs;

internal static class BaseJobHelper
{
	internal static Task WritePerformanceStats(PerformContext context, (string DeviceUUID, double Milliseconds)[] values)
	{
		// An empty array stops here, before any mean or deviation is computed.
		if (values.Length == 0)
		{
			context.WriteLine("No performance data to report");
			return Task.CompletedTask;
		}
		context.WriteLine("Performance Statistics:");
		double mean = Statistics.Mean(values.Select(((string DeviceUUID, double Milliseconds) x) => x.Milliseconds));
		double stdDev = Statistics.StandardDeviation(values.Select(((string DeviceUUID, double Milliseconds) x) => x.Milliseconds));
		context.WriteLine($"Mean: {mean:N0}ms  Standard Deviation: {stdDev:N0}ms");
		foreach (var item in values.OrderBy(((string DeviceUUID, double Milliseconds) x) => x.Milliseconds))
		{
			string deviceUUID = item.DeviceUUID;
			double milliseconds = item.Milliseconds;
			// Z-score of this device against the whole batch: with a mean of 100 ms and a
			// deviation of 20 ms, a 140 ms device prints 2.00 Z.
			double zScore = (milliseconds - mean) / stdDev;
			context.WriteLine($"Device {deviceUUID} took {milliseconds:N0}ms  {zScore:N2} Z  ");
		}
		return Task.CompletedTask;
	}

	internal static string FormatException(Exception ex)
	{
		// Type name, message and stack trace, each on its own newline-separated line.
		return $"{ex.GetType().FullName}\n{ex.Message}\n{ex.StackTrace}";
	}
}
