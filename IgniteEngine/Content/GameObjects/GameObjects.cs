/*
 * Declares two empty classes with no members or behavior.
 */
namespace IgniteEngine.Content.GameObjects
{
	public class CharacterClass { }

	public class DefaultCharacterData { }
}
