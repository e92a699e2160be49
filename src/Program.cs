#region Using Statements
#endregion

namespace LanriTro
{
#if WINDOWS || XBOX
	static class Program
	{
		static void Main()
		{
			using (var game = new LanriTroGame())
				game.Run();
		}
	}
#endif
}
