/*
 * Exception that keeps the subscription access token in `Data` under "SubscriptionAccessToken",
 * next to its message and inner exception.
 */
using System;

namespace ZenroRo.Elite.TotalClient.Abstractions.ElitePlus.LiveData
{
	public class LiveDataInvalidCustomerIdException : Exception
	{
		public LiveDataInvalidCustomerIdException(String message, String SubscriptionAccessToken,
			Exception innerException) : base(message, innerException)
		{
			Data.Add("SubscriptionAccessToken", SubscriptionAccessToken);
		}
	}
}
