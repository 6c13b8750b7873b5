namespace AyaNova.Biz
{
    /// <summary>
    /// An object reference: its type and id.
    /// </summary>
    public class AyaTypeId
    {
        public AyaType AType { get; set; }
        public long ObjectId { get; set; }

        public AyaTypeId() { }

        public AyaTypeId(AyaType aType, long objectId)
        {
            AType = aType;
            ObjectId = objectId;
        }

        //from form text (type as number or name); what doesn't parse stays empty
        public AyaTypeId(string aType, string objectId)
        {
            if (System.Enum.TryParse(aType, out AyaType t))
                AType = t;
            if (long.TryParse(objectId, out long id))
                ObjectId = id;
        }

        public int ATypeAsInt => (int)AType;

        //true when no object is named
        public bool IsEmpty => AType == AyaType.NoType || ObjectId == 0;

        //true for business object types (those that take attachments)
        public bool IsCoreBizObject => AType.HasAttribute(typeof(CoreBizObjectAttribute));
    }
}
