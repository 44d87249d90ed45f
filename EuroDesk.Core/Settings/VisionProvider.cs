/*
 * A vision provider enum whose only member, None, equals zero.
 */
namespace EuroDesk.Core.Settings;

public enum VisionProvider { None = 0 }
