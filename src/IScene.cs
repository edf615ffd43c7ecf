namespace TKTest
{
	/// <summary>Интерфейс движительных событий</summary>
	public interface IScene
	{
		/// <summary>Задание размеров окна вида</summary>
		void InitView(int _w, int _h);
		/// <summary>Завдание размеров окна вида при изменении размеров окна</summary>
		void SetSize(int _w, int _h);
		/// <summary>Отработка передвижения мыши</summary>
		void ProcessMouseMove(KButtons _btns, int _x0, int _y0, int _dx, int _dy);
		/// <summary>Щелчок мыши</summary>
		void ProcessMouseClick(KButtons _btns, int _x, int _y);
		/// <summary>Реализация последовательности опорных кадров и построения тренда между ними</summary>
		void Render();
	}
}
