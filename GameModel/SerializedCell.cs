/*
 * Stores one grid cell's group, effect and prop flags; GameData keeps these row-major in Cells.
 */
using ProtoBuf;

namespace GameModel
{
    [ProtoContract]
    public struct SerializedCell
    {
        [ProtoMember(100)]
        public int GroupId;

        [ProtoMember(200)]
        public EffectType EffectType;

        [ProtoMember(300)]
        public PropType PropType;
    }
}
