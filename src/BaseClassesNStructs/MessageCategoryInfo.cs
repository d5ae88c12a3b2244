namespace brideVo.BaseClassesNStructs
{
    /// <summary>
    /// Settings of one message category.
    /// </summary>
    public class MessageCategoryInfo
    {
        public int SMSVenderId { get; set; }
    }
}
