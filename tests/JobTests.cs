using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

// Runs the program as Main does, against the rp5.ru stand-in, with Mono's registry store in a temporary folder.
public class JobTests
{
	private const string Key = @"Software\Microsoft\CHome\rp5weather";

	static JobTests()
	{
		// A new Guid gives each test process an empty registry store.
		Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Path.GetTempPath(), "rp5weather-" + Guid.NewGuid()));
		// Port 0 lets the system pick a free port; LocalEndpoint then carries the real one into
		// http_proxy.
		TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
		listener.Start();
		// Serve loops forever, so a background thread keeps it from holding the test process open.
		new Thread(() => Rp5ru.Server.Serve(listener)) { IsBackground = true }.Start();
		Environment.SetEnvironmentVariable("http_proxy", "http://" + listener.LocalEndpoint);
	}

	private static object Value(string subKey, string name)
	{
		// subKey is either empty or begins with a backslash, so the path joins without a
		// separator.
		return Microsoft.Win32.Registry.LocalMachine.OpenSubKey(Key + subKey).GetValue(name);
	}

	// Main, with id.txt beside rp5weather.exe naming the station.
	private static void Run(string station)
	{
		File.WriteAllText(Path.Combine(Path.GetDirectoryName(typeof(Dbasic.b4p).Assembly.Location), "id.txt"), station);
		new Dbasic.b4p(new string[0]);
	}

	[Fact]
	public void MainWritesTheFourPagesOfTheForecast()
	{
		Run("5483");

		string img = @"\Program Files\Selrovel\rp5weather\img\";
		string[,] pages =
		{
			{ img + "1n.png", img + "clear.png", "+3 °C", "Ночь, ср 30 сентября", "Без осадков", "Ясно", "Ветер 2 м/с СЗ" },
			{ img + "2d.png", img + "d1.png", "+7 °C", "День, ср 30 сентября", "Дождь", "Переменная облачность", "Ветер 4 м/с З" },
			{ img + "3n.png", img + "ds2.png", "-1 °C", "Ночь, чт 01 октября", "Дождь со снегом", "Облачно с прояснениями", "Ветер 5 м/с С" },
			{ img + "4d.png", img + "s3.png", "-4 °C", "День, чт 01 октября", "Снег", "Пасмурная погода", "Ветер 7 м/с СВ" },
		};
		string[] names = { "img1", "img2", "temperature", "datetime", "falls", "cloud_cover", "wind" };
		for (int page = 0; page < 4; page++)
			for (int name = 0; name < names.Length; name++)
				Assert.Equal(pages[page, name], Value(@"\Page" + (page + 1), names[name]));
		Assert.Equal("rp5weather", Value(@"\CondensedPage", "PluginLabel"));
		Assert.Equal(3, Value("", "Updated"));
	}

	[Fact]
	public void AStationWithNoForecastEndsInTheSaveErrorWithUpdatedZero()
	{
		string shown = null;
		// Polls every 200 ms for an open form while the program's message box waits.
		System.Windows.Forms.Timer closer = new System.Windows.Forms.Timer { Interval = 200, Enabled = true };
		closer.Tick += delegate
		{
			if (Application.OpenForms.Count == 0)
				return;
			Form box = Application.OpenForms[0];
			// Mono's message box keeps its text in msgbox_text.
			shown = (string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box);
			box.Close();
		};
		Run("1");
		closer.Dispose();
		Assert.StartsWith("An error occurred on sub __main_save.", shown);
		Assert.Equal(0, Value("", "Updated"));
	}
}
