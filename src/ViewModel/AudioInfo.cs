namespace VoiceChanger.ViewModel
{
    /// <summary>
    /// A loaded clip: its display name and its full path on disk.
    /// </summary>
    public class AudioInfo
    {
        /// <summary>
        /// 音频文件名
        /// </summary>
        public string FileName { get; set; }

        /// <summary>
        /// 音频文件原路径
        /// </summary>
        public string FilePath { get; set; }
    }
}
