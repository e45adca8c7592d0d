namespace VoiceChanger.Help
{
    public static class MediaTags
    {
        /// <summary>
        /// Writes the label into the media file's comment tag.
        /// </summary>
        public static void SetsMediaFileLabels(string file, string label)
        {
            using (var media = TagLib.File.Create(file))
            {
                media.Tag.Comment = label;
                media.Save();
            }
        }
    }
}
