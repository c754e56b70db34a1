namespace SalonRitim;

/// <summary>
/// MolaBas and MolaBit are nullable together or apart; nothing here enforces a break lying inside
/// Bas and Bit.
/// </summary>
public sealed record Mesai(int Bas, int Bit, int? MolaBas, int? MolaBit);

/// <summary>Bir zaman aralığı ve kaynak numarası.</summary>
public sealed record DoluAralik(int Bas, int Bit, string No);
