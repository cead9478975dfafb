/*
 * Holds the serializable settings for a charge-style move, shown in the behaviour-tree editor
 * through the label, popup and conditional attributes. NPCharge hands the whole object to the
 * SkillHelper move routines. NPCharge can also overwrite Area while the skill runs.
 */
namespace ETHotfix
{
    [System.Serializable]
    public class MoveData
    {
        [NPBehave.CustomLabel("伤害比例")]
        public float DamagePercent;
        [NPBehave.CustomLabel("范围")]
        public float Area;
        [NPBehave.CustomLabel("持续时间")]
        public float LastTime;
        [NPBehave.CustomLabel("速度")]
        public float Speed;
        [NPBehave.CustomLabel("加速度")]
        public float Acceleration;
        [NPBehave.CustomLabel("移动特效")]
        public string Effect;
        /// <summary>
        /// The choices for EffectPlace come from GetEffectPlaces below, which passes on
        /// BehaviourHelper.EffectPlaces.
        /// </summary>
        [NPBehave.Popup("GetEffectPlaces", true)]
        [NPBehave.CustomLabel("特效绑定位置")]
        public int EffectPlace;
        [NPBehave.CustomLabel("击中特效")]
        public string HitEffect;
        [NPBehave.CustomLabel("重复检测间隔")]
        public float CheckInteval;
        [NPBehave.CustomLabel("检测宽度")]
        public float CheckWeight;
        [NPBehave.CustomLabel("检测高度")]
        public float CheckHeight;
        [NPBehave.SerializeFieldList(EmptyLabel = "无", CustomLabel = "皮肤支持")]
        public StringList Skins = new StringList();
        [NPBehave.CustomLabel("击退距离")]
        public float HitBack;
        [NPBehave.CustomLabel("终点停留时间")]
        public float StayTime;
        [NPBehave.CustomLabel("冲锋动画")]
        public string AnimName;
        [NPBehave.CustomLabel("动画延迟时长")]
        public float DelayTime;
        [NPBehave.SerializeFieldList(EmptyLabel = "无", CustomLabel = "增益")]
        public SingleBuffDataList BuffList;
        [NPBehave.CustomLabel("是否返回")]
        public bool IsBack;
        [NPBehave.CustomLabel("固定方向")]
        public bool IsFixDir;
        /// <summary>
        /// BackDamagePercent and BackBuffList are shown only while IsBack is true, as read through
        /// GetIsBack.
        /// </summary>
        [NPBehave.Conditional("GetIsBack", NPBehave.BoolTest.ShowIfTrue), NPBehave.CustomLabel("返回伤害比例")]
        public float BackDamagePercent;
        [NPBehave.Conditional("GetIsBack", NPBehave.BoolTest.ShowIfTrue), NPBehave.SerializeFieldList(EmptyLabel = "无", CustomLabel = "返回增益")]
        public SingleBuffDataList BackBuffList;

        /// <summary>
        /// The attributes above name these two properties as strings.
        /// </summary>
        public NPBehave.PopupValues<int> GetEffectPlaces => BehaviourHelper.EffectPlaces;
        public bool GetIsBack => IsBack;
    }
}
