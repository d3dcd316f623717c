using System;
using System.Diagnostics;
using System.Reflection;

namespace PriveTec.ImportSubiekt;

public class ToolsVersion
{
	public static string Version = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).ProductVersion;
	
	// data ostatnie aktualizacji
	private static DateTime BuildDate => new DateTime(2025, 06, 01);
	
	// pobierz wersję
	public static string PobierzCopyrigth() => "created by PRIDAREX Copyright Ⓒ 2025";
	public static string PobierzWersje() => "Wersja: " + Version;
	/// <summary>
	/// OnlyNumber gives eight digits, yyyyMMdd; otherwise a labelled yyyy-MM-dd HH:mm stamp.
	/// </summary>
	public static string PobierzDateKompilacji(bool OnlyNumber = false) => OnlyNumber ? BuildDate.ToString("yyyyMMdd") : $"Aktualizacja: {BuildDate:yyyy-MM-dd HH:mm}";

}
