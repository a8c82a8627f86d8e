using System.Threading;

namespace DNP_211_Reader
{
    // The one Modbus TCP connection is shared by Form1's poll and the Output Dialogs (Form3).
    public static class RxTxMutex
    {
        // Requests sent on the connection whose reply is still to be read; 0 when it is free.
        public static int Mut = 0;
        // Set when the connection is given back.
        public static ManualResetEvent mre = new ManualResetEvent(false);
    }
}
