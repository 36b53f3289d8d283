/*
 * Context-menu actions that spawn sample windows to exercise the window system. They cover plain
 * windows at low and high priority, a connection error, a yes/no dialog whose answers open result
 * windows, and a window whose body grows and shrinks as its buttons add or remove random lines.
 * The addable-text window and its line list are kept in fields so the button handlers can rebuild
 * its body.
 */
using System.Collections.Generic;
using UnityEngine;

public class DebugWindowGeneration : MonoBehaviour
{
	private Window addableTextWindow;
	private List<string> textInWindow = new List<string>();
	
	public void Awake()
	{
		// Outside debug builds the component removes itself, so these test windows cannot be
		// created from it in a release player.
		if( !Debug.isDebugBuild )
			Destroy( this );
	}

	[ ContextMenu( "CreateErrorWindow" ) ]
	public void CreateConnectionErrorWindow()
	{
		ConnectionErrorWindow.CreateWindow();	
	}
	
	[ ContextMenu( "CreateGenericLowPriorityWindow" ) ]
	public void CreateGenericLowPriorityWindow()
	{
		var window = Window.CreateWindow();
		window.SetWindowHeaderColor( Color.gray );
		window.SetWindowHeaderText( "I'm new window" );
		window.SetWindowBodyText( "Hey I'm Text" );
		// Priority 0 here against 90000 in the other samples lets the manager's ordering be
		// checked, since each assignment triggers reprioritization.
		window.WindowPriority = 0;
		
		Window.RegisterWindow( window );
	}
	
	[ ContextMenu( "CreateGenericHighPriorityWindow" ) ]
	public void CreateGenericHighPriorityWindow()
	{
		var window = Window.CreateWindow();
		window.SetWindowHeaderColor( Color.green );
		window.SetWindowHeaderText( "I'M NEW IMPORTANT WINDOW" );
		window.SetWindowBodyText( "AND I HAVE TEXT!" );
		window.WindowPriority = 90000;
		
		Window.RegisterWindow( window );
	}

	[ ContextMenu( "CreateYesOrNoDialogWindow" ) ]
	public void CreateYesOrNoDialogWindow()
	{
		var window = Window.CreateWindow();
		window.SetWindowHeaderColor( Color.blue );
		window.SetWindowHeaderText( "I am going to ask you a question." );
		window.SetWindowBodyText( "<color=red>Is this text red?</color>" );
		// The default buttons and the close button are removed, so the only way out is to answer.
		window.RemoveButtons();
		window.RemoveCloseButton();
		// Each answer button runs its result handler and then closes the dialog, because the two
		// actions are added in that order.
		window.CreateButton( string.Empty, 56, 56, "Yes", YesButton, window.CloseWindow );
		window.CreateButton( string.Empty, 56, 56, "No", NoButton, window.CloseWindow );
		window.WindowPriority = 90000;
		
		Window.RegisterWindow( window );
	}

	private void YesButton()
	{
		var window = Window.CreateWindow();
		window.SetWindowHeaderColor( Color.green );
		window.SetWindowHeaderText( "Your Answer was..." );
		window.SetWindowBodyText( "CORRECT!" );
		window.WindowPriority = 90000;
		
		Window.RegisterWindow( window );
	}
	
	private void NoButton()
	{
		var window = Window.CreateWindow();
		window.SetWindowHeaderColor( Color.red );
		window.SetWindowHeaderText( "Your Answer was..." );
		window.SetWindowBodyText( "WRONG!" );
		window.WindowPriority = 90000;
		
		Window.RegisterWindow( window );
	}
	
	[ ContextMenu( "CreateWindowWithAddableText" ) ]
	public void CreateWindowWithAddableText()
	{
		// Only one addable-text window is kept; a new request closes the previous one first.
		if( addableTextWindow != null )
			addableTextWindow.CloseWindow();
		
		addableTextWindow = Window.CreateWindow();
		addableTextWindow.SetWindowInformation( Color.cyan, "I'm a window with addable text", string.Empty, 0, 1 );
		addableTextWindow.RemoveButtons();
		addableTextWindow.CreateButton( string.Empty, 56, 56, "Add Text", AddTextToBody );
		addableTextWindow.CreateButton( string.Empty, 56, 56, "Remove Text", RemoveTextFromBody );
		textInWindow.Clear();
		Window.RegisterWindow( addableTextWindow );
	}
	
	private void AddTextToBody()
	{
		// Random.Range with a float bound returns a float from 0 to 100, and the leading newline
		// puts each entry on its own line.
		string newLine = "\nNew Line of Text " + Random.Range( 0, 100.0f );
		textInWindow.Add( newLine );
		
		addableTextWindow.SetWindowBodyText( BuildWindowString() );
	}
	
	private void RemoveTextFromBody()
	{
		// With no lines left, the body is left as it is.
		if( textInWindow.Count == 0 )
		{
			return;
		}

		textInWindow.RemoveAt( textInWindow.Count - 1 );
		addableTextWindow.SetWindowBodyText( BuildWindowString() );
	}

	private string BuildWindowString()
	{
		string combinedString = string.Empty;
		foreach( string line in textInWindow )
		{
			combinedString += line;
		}
		return combinedString;
	}
}
