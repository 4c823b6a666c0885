/*
 * Runs one web command synchronously with retries and mirrors its progress on an optional
 * indicator. Each pass executes the command: Success or Failure ends the loop, while other results
 * retry either immediately, up to the command's limit, or after a RetryTimeProvider delay shown as
 * a countdown. The final status always reaches HandleComplete before the indicator shows the
 * outcome, and all waits block the calling thread.
 */
using System;
using General.Extensions;
using GlobalBehaviours;
using UnityEngine;

namespace WCF
{
	public class PortalCommandExecutor
	{
		private const string ErrorMessageConnectionKey = "PortalServiceManager/Error_Connection";
		private const string ErrorMessageServerKey = "PortalServiceManager/Error_Server";
		private const string RetryMessageKey = "PortalServiceManager/Retry";

		public Status Execute_async(Commands.WebCommandBase command, PortalServiceIndicator indicator = null)
		{
			if(indicator != null)
				indicator.SetTexture(PortalServiceIndicator.Mode.Sending);

			Status commandResult;
			
			var retryProvider = new RetryTimeProvider();
			var numImmediateRetries = 0;
			while (true)
			{
				// Skip retries once the app is quitting so shutdown isn't blocked.
			if (GlobalBehaviour.AppIsQuitting)
			{
				Debug.Log($"ExecuteCommand - Skipping {command.Name}, app is quitting");
				// Reported as Failure, so HandleComplete and the indicator treat quitting as a
				// server error.
				commandResult = Status.Failure;
				break;
			}

			commandResult = command.Execute();
				
				// The loop continues only for a non-final status with retries allowed. A delayed
				// retry also needs RetryTimeProvider to have one remaining, while immediate
				// retries are capped below instead.
				if(commandResult == Status.Success || commandResult == Status.Failure || (!command.RetryImmediately && !retryProvider.HasRetryRemaining()) || !command.ShouldRetry)
					break;

				if (command.RetryImmediately)
				{
					numImmediateRetries++;
					// With MaxImmediateRetries set to 2, the command runs at most three times: the
					// third failure raises the count to 3 and ends the loop with that status.
					if (numImmediateRetries > command.MaxImmediateRetries)
						break;
					
					Debug.LogWarning("Execute failed, retrying immediately, attempt " + numImmediateRetries + ". " + command.Name);
				}
				else
				{ 
					float retryTime = retryProvider.GetRetryTime();

					DateTime startTime = DateTime.Now;
					while(true)
					{
						var elapsed = DateTime.Now - startTime;
						if(elapsed.TotalSeconds >= retryTime)
						{
							if (indicator != null) 
								indicator.SetText("...");
							break;
						}

						// Counts down in whole seconds. With a 5 s delay and 1.3 s elapsed, 4 is
						// shown, and the text refreshes every 100 ms.
						double timeRemaining = retryTime - Math.Floor(elapsed.TotalSeconds);
						var message = string.Format(RetryMessageKey.GetLocalizedText(), timeRemaining.ToString("N0"));
						if(indicator != null)
							indicator.SetText(message);

						System.Threading.Thread.Sleep(100);
					}
					
					Debug.LogFormat("ExecuteCommand - Failed, trying again.. ({0})", command.GetType().Name);
					retryProvider.GoToNextRetryTime();
				}
			}

			command.HandleComplete(commandResult);

			if(indicator != null) 
			{
				PortalServiceIndicator.Mode mode;
				string message;
				
				switch(commandResult)
				{
					case Status.Success:
						mode = PortalServiceIndicator.Mode.Success;
						message = string.Empty;
						break;
					case Status.Failure:
						mode = PortalServiceIndicator.Mode.Error;
						message = ErrorMessageServerKey.GetLocalizedText();
						break;
					case Status.TransientFailure:
						mode = PortalServiceIndicator.Mode.Error;
						message = ErrorMessageConnectionKey.GetLocalizedText();
						break;
					default:
						throw new ArgumentOutOfRangeException();
				}
				
				indicator.SetTexture(mode);
				indicator.SetText(message);
			}
			
			return commandResult;
		}
	}
}
