namespace IgniteEngine.Definitions.SHN
{
	public class FaceInfo { }

	public class HairInfo { }

	public class HairColorInfo { }

	public class SingleData { }
}
