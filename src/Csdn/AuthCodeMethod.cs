namespace Csdn
{
    /// <summary>
    /// 验证码方法
    /// </summary>
    public enum AuthCodeMethod
    {
        /// <summary>
        /// 编码
        /// </summary>
        Encode,
        /// <summary>
        /// 解码
        /// </summary>
        Decode
    }
}
