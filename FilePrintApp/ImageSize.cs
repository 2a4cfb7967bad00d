/*
 * Width and height pair that ConfigHelper persists in the ImageSize app setting.
 */
namespace FilePrintApp
{
    /// <summary>
    /// 缓存图片临时改变尺寸
    /// </summary>
    public class ImageSize
    {
        public int Width { get; set; }
        public int Height { get; set; }
    }
}
