/*
 * Callback signatures for response info, transfer progress and completion notifications.
 */
namespace RingTone
{
    public delegate void ResponseInfoDelegate(string statusDescr, string contentLength);
    public delegate void ProgressDelegate(int totalBytes, double pctComplete, double transferRate);
    public delegate void DoneDelegate();
}
