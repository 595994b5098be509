namespace TalroLin.IPC
{
    /// <summary>
    ///     Event Callback for the Output Stream
    /// </summary>
    /// <param name="str">Message to be Written to the Stream</param>
    public delegate string OnWriteEvent(string str);
}
