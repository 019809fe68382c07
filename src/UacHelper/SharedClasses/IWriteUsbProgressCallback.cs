/*
 * Callbacks the service invokes on the client while USB and image operations run. Most members are
 * one-way, so the service does not wait. GetIsCanceled and AskUserConfirmation are request-reply,
 * so the service blocks until the client answers.
 */
using EngineLib;
using System.ServiceModel;

namespace UacHelper.SharedClasses
{
    public interface IWriteUsbProgressCallback
    {
        [OperationContract(IsOneWay = true)]
        void OnBurnMessage(string Message, TMediaProcessLogMessageType MessageType);

        [OperationContract(IsOneWay = true)]
        void OnSetProgress(double nPercent);

        [OperationContract(IsOneWay = true)]
        void OnFinish(int hrResult);

        [OperationContract(IsOneWay = true)]
        void OnProgress(long nCurrentSector, long nTotalPos);

        [OperationContract(IsOneWay = true)]
        void OnSetLogEvent(string bsLogEvent);

        [OperationContract(IsOneWay = false)]
        int GetIsCanceled();

        [OperationContract(IsOneWay = true)]
        void SetMaxStages(int nMaxStages);

        [OperationContract(IsOneWay = true)]
        void SetCurrentStage(int nStage);

        /// <summary>
        /// The client's bool reply is what the service receives back.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        bool AskUserConfirmation(WriteFlashResult processStage);
    }
}
