namespace Lanneza
{
/// <summary>
/// Receives the pointer events of the InputTracker on the object it is on (or a child of it).
/// </summary>
public interface IClickable
{
	/// <summary>
	/// Every member must be implemented, even by objects that only react to a click.
	/// </summary>
	void Down();
	void Drag();
	void Click();
	void Up();
	void HoverStart();
	void Hover();
	void HoverEnd();
}
}
