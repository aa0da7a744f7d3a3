/*
 * Host services for screens, windows, file, folder and print dialogs, and message boxes that take
 * a text key plus format arguments.
 */
using System.Windows.Documents;

namespace ObnoTec.Framework
{
	public interface IShow
	{
		void Screen(IScreen screen, bool forceClose);

		void Window(IWindow window);

		/// <summary>
		/// This overload returns the window's Result, typed by T.
		/// </summary>
		T Window<T>(IWindow<T> window);

		string SaveFileDialog(string fileName, string ext, string filter);

		string OpenFileDialog(string initialDirectory, string filter);

		string OpenFolderDialog(string initialDirectory);

		void PrintDialog(DocumentPaginator document);

		void Close(IWindow window);

		bool Confirmation(string textKey, params object[] args);

		void Warning(string textKey, params object[] args);

		void Error(string textKey, params object[] args);

		void Notice(string textKey, params object[] args);
	}
}
