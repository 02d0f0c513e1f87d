public enum EffectTag {
}
