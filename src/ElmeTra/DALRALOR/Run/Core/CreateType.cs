namespace Zenrolor.Core
{
    /// <summary>
    /// 菜单项的创建类型, None 为系统菜单
    /// </summary>
    public enum CreateType
    {
        /// <summary>
        /// Value 0, so an item with no type set counts as a system item.
        /// </summary>
        None,
        Form,
        ActionCommand
    }

    /// <summary>
    /// 窗体的显示方式
    /// </summary>
    public enum FormShowType
    {
        Document,
        Dialog
    }
}
