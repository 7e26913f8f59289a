/*
 * Numbered identifiers for the three app variants the code can run as.
 */
namespace TorbeZa
{
	public enum AppType { BravaNor = 1, NorvaVik = 2, DorveNia = 3 }
}
