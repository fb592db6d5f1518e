namespace ObtaNo.IO
{
    /// <summary>
    /// An object that writes itself to and reads itself from a BMStream; its class id comes from
    /// BMRegistry.
    /// </summary>
    public interface BMExternalisable
    {
        void WriteExternal(BMStream output);
        void ReadExternal(BMStream input);
    }
}
