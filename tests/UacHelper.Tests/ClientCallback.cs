/*
 * Test double of the client's callback. It records log messages, counts progress calls, answers
 * confirmation requests with ConfirmAnswer and reports Canceled when asked about cancel. It also
 * wakes a test waiting in WaitFinish when OnFinish arrives.
 */
using System.Collections.Generic;
using System.ServiceModel;
using System.Threading;
using EngineLib;
using UacHelper.SharedClasses;
using Xunit;

namespace UacHelper.Tests
{
	/// <summary>
	/// The client app's side of the callback contract: records what the helper reports
	/// </summary>
	[CallbackBehavior(ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false)]
	public class ClientCallback : IWriteUsbProgressCallback
	{
		public bool ConfirmAnswer;
		public int Canceled;
		public readonly List<WriteFlashResult> Confirmations = new List<WriteFlashResult>();
		public readonly List<string> Messages = new List<string>();
		public int ProgressCalls;
		public int FinishResult;
		/// <summary>
		/// AutoResetEvent, so each WaitFinish consumes one OnFinish, and a test that runs two jobs
		/// waits once per job.
		/// </summary>
		private readonly AutoResetEvent _finished = new AutoResetEvent(false);

		/// <summary>
		/// Waits for OnFinish and returns its HRESULT
		/// </summary>
		public int WaitFinish()
		{
			// The 20-second limit turns a lost OnFinish into a failed assertion instead of a hung
			// test.
			Assert.True(_finished.WaitOne(20000), "OnFinish was not called");
			return FinishResult;
		}

		public void OnBurnMessage(string Message, TMediaProcessLogMessageType MessageType)
		{
			// Locked because ConcurrencyMode.Multiple lets callbacks arrive on several threads at
			// once; ProgressCalls uses Interlocked for the same reason.
			lock (Messages) Messages.Add(MessageType + ": " + Message);
		}

		public void OnSetProgress(double nPercent)
		{
			Interlocked.Increment(ref ProgressCalls);
		}

		public void OnFinish(int hrResult)
		{
			// FinishResult is stored before Set so the woken WaitFinish reads this job's code.
			FinishResult = hrResult;
			_finished.Set();
		}

		public void OnProgress(long nCurrentSector, long nTotalPos)
		{
			Interlocked.Increment(ref ProgressCalls);
		}

		public void OnSetLogEvent(string bsLogEvent)
		{
		}

		public int GetIsCanceled()
		{
			return Canceled;
		}

		public void SetMaxStages(int nMaxStages)
		{
		}

		public void SetCurrentStage(int nStage)
		{
		}

		public bool AskUserConfirmation(WriteFlashResult processStage)
		{
			// Every request is recorded, so tests can check which stage asked and how often.
			lock (Confirmations) Confirmations.Add(processStage);
			return ConfirmAnswer;
		}
	}
}
