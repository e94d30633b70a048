/*
 * Holds seven resource amounts as doubles and gives the arithmetic, comparison, rounding,
 * clamping, validation and formatting done on them. Instance operations change the object in
 * place, and some return it so calls can chain; the static Substract, Accelerate, Scale and Round
 * overloads, and operator *, clone first and leave their input unchanged. The helpers that pick
 * one kind scan the fields in fixed orders that differ: ToResourcesType starts at GoldMoney, while
 * GetAny and GetPositiveTypes start at Money.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Json;


namespace Assets.Model.Base.Gameplay.Common
{
	public class Resources
	{
		/// <summary>
		/// Each field carries a one-letter JsonAttribute key, and the seven keys must stay
		/// distinct; note that "c" belongs to Biochips and "b" to BlackCrystals, while ToString and
		/// ToShortString print B for Biochips and C for BlackCrystals.
		/// </summary>
		[JsonAttribute("g")]
		public double GoldMoney;

		[JsonAttribute("m")]
		public double Money;

		[JsonAttribute("u")]
		public double Uranium;

		[JsonAttribute("t")]
		public double Titanite;

		[JsonAttribute("c")]
		public double Biochips;

		[JsonAttribute("b")]
		public double BlackCrystals;

		[JsonAttribute("i")]
		public double ConstructionItems;


		/// <summary>
		/// All seven amounts start at zero.
		/// </summary>
		public Resources()
		{ }

		/// <summary>
		/// Only the last three kinds may be left out; they default to zero.
		/// </summary>
		public Resources(double goldMoney, double money, double uranium, double titanite, double biochips = 0, double blackCrystals = 0, double constructionItems = 0)
		{
			GoldMoney = goldMoney;
			Money = money;
			Uranium = uranium;
			Titanite = titanite;
			Biochips = biochips;
			BlackCrystals = blackCrystals;
			ConstructionItems = constructionItems;
		}

		public static Resources FromGoldMoney(double goldMoney)
		{
			return new Resources(goldMoney, 0, 0, 0, 0, 0, 0);
		}

		public static Resources FromMoney(double money)
		{
			return new Resources(0, money, 0, 0, 0, 0, 0);
		}

		public static Resources FromUranium(double uranium)
		{
			return new Resources(0, 0, uranium, 0, 0, 0, 0);
		}

		public static Resources FromTitanite(double titanite)
		{
			return new Resources(0, 0, 0, titanite, 0, 0, 0);
		}

		public static Resources FromBiochips(double biochips)
		{
			return new Resources(0, 0, 0, 0, biochips, 0, 0);
		}

		public static Resources FromBlackCrystals(double blackCrystals)
		{
			return new Resources(0, 0, 0, 0, 0, blackCrystals, 0);
		}

		public static Resources FromConstructionItems(double constructionItems)
		{
			return new Resources(0, 0, 0, 0, 0, 0, constructionItems);
		}

		/// <summary>
		/// Builds an object holding amount in one kind and zero in the rest; a typeId outside the
		/// seven listed cases throws ArgumentOutOfRangeException.
		/// </summary>
		public static Resources FromType(ResourceTypeId typeId, double amount)
		{
			switch (typeId)
			{
				case ResourceTypeId.GoldMoney:
					return FromGoldMoney(amount);
				case ResourceTypeId.Money:
					return FromMoney(amount);
				case ResourceTypeId.Uranium:
					return FromUranium(amount);
				case ResourceTypeId.Titanite:
					return FromTitanite(amount);
				case ResourceTypeId.Biochips:
					return FromBiochips(amount);
				case ResourceTypeId.BlackCrystals:
					return FromBlackCrystals(amount);
				case ResourceTypeId.ConstructionItems:
					return FromConstructionItems(amount);
			}
			throw new ArgumentOutOfRangeException("typeId");
		}

		/// <summary>
		/// Shares its name with the static factory but reads rather than builds: it returns the
		/// current amount of one kind, and throws on any other typeId.
		/// </summary>
		public double FromType(ResourceTypeId typeId)
		{
			switch (typeId)
			{
				case ResourceTypeId.Money:
					return Money;
				case ResourceTypeId.Uranium:
					return Uranium;
				case ResourceTypeId.Titanite:
					return Titanite;
				case ResourceTypeId.Biochips:
					return Biochips;
				case ResourceTypeId.GoldMoney:
					return GoldMoney;
				case ResourceTypeId.BlackCrystals:
					return BlackCrystals;
				case ResourceTypeId.ConstructionItems:
					return ConstructionItems;
			}
			throw new ArgumentOutOfRangeException("typeId");
		}

		/// <summary>
		/// Returns the first kind with a positive amount, scanning from GoldMoney; when none is
		/// positive it returns -1 cast to ResourceTypeId, so callers must test for that. Example:
		/// {GoldMoney 5, Money 3} gives GoldMoney here, while GetAny gives 3, the Money amount.
		/// </summary>
		public ResourceTypeId ToResourcesType()
		{
			if (GoldMoney > 0)
			{
				return ResourceTypeId.GoldMoney;
			}
			else if (Money > 0)
			{
				return ResourceTypeId.Money;
			}
			else if (Uranium > 0)
			{
				return ResourceTypeId.Uranium;
			}
			else if (Titanite > 0)
			{
				return ResourceTypeId.Titanite;
			}
			else if (Biochips > 0)
			{
				return ResourceTypeId.Biochips;
			}
			else if (BlackCrystals > 0)
			{
				return ResourceTypeId.BlackCrystals;
			}
			else if (ConstructionItems > 0)
			{
				return ResourceTypeId.ConstructionItems;
			}
			return (ResourceTypeId)(-1);
		}

		/// <summary>
		/// Arguments come in the order titanite, uranium, money, the reverse of the constructor's
		/// order for those three.
		/// </summary>
		public static Resources FromTUM(double titanite, double uranium, double money)
		{
			return new Resources(0, money, uranium, titanite, 0, 0, 0);
		}

		public Resources Clone()
		{
			return new Resources(GoldMoney, Money, Uranium, Titanite, Biochips, BlackCrystals, ConstructionItems);
		}

		/// <summary>
		/// string.Format without a provider uses the current culture, so the decimal separator here
		/// can differ from ToShortString, whose values are formatted invariantly.
		/// </summary>
		public override string ToString()
		{
			return string.Format("[ G {0}, M {1}, U {2}, T {3}, B{4}, C {5}, I {6} ]", GoldMoney, Money, Uranium, Titanite, Biochips, BlackCrystals, ConstructionItems);
		}

		/// <summary>返回短字符串, 000k 000m 000b</summary>
		public string ToShortString()
		{
			return string.Format("[ G {0}, M {1}, U {2}, T {3}, B {4}, C {5}, I {6} ]",
				ToShortValueStr(GoldMoney), ToShortValueStr(Money), ToShortValueStr(Uranium), ToShortValueStr(Titanite), ToShortValueStr(Biochips), ToShortValueStr(BlackCrystals), ToShortValueStr(ConstructionItems));
		}

		public string ToGoldMoneyString()
		{
			return ToShortValueStr(GoldMoney);

		}

		/// <summary>
		/// Divides by the largest of 1e9, 1e6 or 1000 that v reaches and appends b, m or k, keeping
		/// at most one decimal and dropping a trailing zero. Examples: 1,234,567 gives "1.2m", 2000
		/// gives "2k", 999,950 stays below 1e6 and gives "1000k", and -5000 falls through to the
		/// plain branch as "-5000".
		/// </summary>
		public static string ToShortValueStr(double v)
		{
			if (v >= 1e9)
			{
				double vv = v / 1e9;
				return vv.ToString("#0.#b", NumberFormatInfo.InvariantInfo);
			}
			else if (v >= 1e6)
			{
				double vv = v / 1e6;
				return vv.ToString("#0.#m", NumberFormatInfo.InvariantInfo);
			}
			else if (v >= 1000)
			{
				double vv = v / 1000;
				return vv.ToString("#0.#k", NumberFormatInfo.InvariantInfo);
			}
			else
			{
				return v.ToString("0.#", NumberFormatInfo.InvariantInfo);
			}
		}

		/// <summary>
		/// Returns the first positive amount in the order Money, Uranium, Titanite, GoldMoney,
		/// Biochips, BlackCrystals, ConstructionItems, or 0 when none is positive; GetPositiveTypes
		/// must keep this same order for GetResourceTypeId to name the kind returned here.
		/// </summary>
		public double GetAny()
		{
			if (Money > 0)
			{
				return Money;
			}
			if (Uranium > 0)
			{
				return Uranium;
			}
			if (Titanite > 0)
			{
				return Titanite;
			}
			if (GoldMoney > 0)
			{
				return GoldMoney;
			}
			if (Biochips > 0)
			{
				return Biochips;
			}
			if (BlackCrystals > 0)
			{
				return BlackCrystals;
			}
			if (ConstructionItems > 0)
			{
				return ConstructionItems;
			}
			return 0;
		}

		/// <summary>
		/// The positive amounts by kind, in the order GetAny reads them.
		/// </summary>
		private IEnumerable<ResourceTypeId> GetPositiveTypes()
		{
			if (Money > 0) yield return ResourceTypeId.Money;
			if (Uranium > 0) yield return ResourceTypeId.Uranium;
			if (Titanite > 0) yield return ResourceTypeId.Titanite;
			if (GoldMoney > 0) yield return ResourceTypeId.GoldMoney;
			if (Biochips > 0) yield return ResourceTypeId.Biochips;
			if (BlackCrystals > 0) yield return ResourceTypeId.BlackCrystals;
			if (ConstructionItems > 0) yield return ResourceTypeId.ConstructionItems;
		}

		/// <summary>
		/// The kind of the amount GetAny gives; Money when nothing is positive.
		/// </summary>
		public ResourceTypeId GetResourceTypeId()
		{
			// The loop returns on the first yielded kind, so the iterator stops after the first
			// positive field.
			foreach (var type in GetPositiveTypes())
				return type;
			return ResourceTypeId.Money;
		}

		/// <summary>
		/// The kind a boost applies to: the only positive amount, or null when none or several are.
		/// </summary>
		public ResourceTypeId? GetResourceBoostTypeId()
		{
			ResourceTypeId? result = null;
			foreach (var type in GetPositiveTypes())
			{
				// A second positive kind ends the scan with null at once, without reading the
				// remaining fields.
				if (result.HasValue) return null;
				result = type;
			}
			return result;
		}

		/// <summary>
		/// Compares all seven amounts exactly with double.Equals, so amounts that differ only by
		/// rounding noise are unequal, while two NaN amounts count as equal.
		/// </summary>
		public bool Equals(Resources other)
		{
			if (ReferenceEquals(null, other))
			{
				return false;
			}

			if (ReferenceEquals(this, other))
			{
				return true;
			}

			return other.GoldMoney.Equals(GoldMoney) && other.Money.Equals(Money) && other.Uranium.Equals(Uranium) && other.Titanite.Equals(Titanite) && other.Biochips.Equals(Biochips) && other.BlackCrystals.Equals(BlackCrystals) && other.ConstructionItems.Equals(ConstructionItems);
		}

		public bool NotEquals(Resources other)
		{
			return !Equals(other);
		}

		/// <summary>
		/// True only when every kind is at least r's; both this and LessOrEquals can be false, e.g.
		/// {Money 5, Uranium 1} against {Money 1, Uranium 5}. A null r throws.
		/// </summary>
		public bool GreaterOrEquals(Resources r)
		{
			return
				GoldMoney >= r.GoldMoney &&
				Money >= r.Money &&
				Uranium >= r.Uranium &&
				Titanite >= r.Titanite &&
				Biochips >= r.Biochips &&
				BlackCrystals >= r.BlackCrystals &&
				ConstructionItems >= r.ConstructionItems;
		}

		public bool LessOrEquals(Resources r)
		{
			return GoldMoney <= r.GoldMoney &&
				Money <= r.Money &&
				Uranium <= r.Uranium &&
				Titanite <= r.Titanite &&
				Biochips <= r.Biochips &&
				BlackCrystals <= r.BlackCrystals &&
				ConstructionItems <= r.ConstructionItems;
		}

		/// <summary>
		/// Unlike GreaterOrEquals, kinds where r is within double.Epsilon of zero are skipped, so a
		/// negative own amount there does not block. Example: own {Money -3, Uranium 5} against r
		/// {Uranium 2} gives true here but false from GreaterOrEquals. A null r gives false.
		/// </summary>
		public bool CanSubstract(Resources r)
		{
			return r == null ? false : ((Math.Abs(r.GoldMoney) < double.Epsilon || GoldMoney >= r.GoldMoney) &&
				(Math.Abs(r.Uranium) < double.Epsilon || Uranium >= r.Uranium) &&
				(Math.Abs(r.Titanite) < double.Epsilon || Titanite >= r.Titanite) &&
				(Math.Abs(r.Money) < double.Epsilon || Money >= r.Money) &&
				(Math.Abs(r.Biochips) < double.Epsilon || Biochips >= r.Biochips) &&
				(Math.Abs(r.BlackCrystals) < double.Epsilon || BlackCrystals >= r.BlackCrystals) &&
				(Math.Abs(r.ConstructionItems) < double.Epsilon || ConstructionItems >= r.ConstructionItems));
		}

		/// <summary>
		/// Applies each argument in array order to this object in place and returns it; a null
		/// element throws inside Change.
		/// </summary>
		public Resources Add(params Resources[] rc)
		{
			return Change(1, rc);
		}

		public Resources Substract(params Resources[] rc)
		{
			return Change(-1, rc);
		}

		private Resources Change(int sign, params Resources[] rc)
		{
			foreach (var r in rc)
			{
				Change(r, sign);
			}
			return this;
		}

		/// <summary>
		/// A single argument binds to this overload rather than the params one; both end in the
		/// same per-field Change.
		/// </summary>
		public Resources Add(Resources r)
		{
			return Change(r, 1);
		}

		public Resources Substract(Resources r)
		{
			return Change(r, -1);
		}

		/// <summary>
		/// Clones r first, so r itself is left unchanged and the difference is a new object.
		/// </summary>
		public static Resources Substract(Resources r, Resources sr)
		{
			r = r.Clone();
			r.Substract(sr);
			return r;
		}

		/// <summary>
		/// Adds sign times each of r's amounts with no clamping, so subtraction can go negative:
		/// Money 3 minus Money 5 leaves -2. Each field reads r's value before writing its own, so r
		/// may be this: Add(this) doubles every amount.
		/// </summary>
		private Resources Change(Resources r, int sign)
		{
			GoldMoney = GoldMoney + sign * r.GoldMoney;
			Money = Money + sign * r.Money;
			Uranium = Uranium + sign * r.Uranium;
			Titanite = Titanite + sign * r.Titanite;
			Biochips = Biochips + sign * r.Biochips;
			BlackCrystals = BlackCrystals + sign * r.BlackCrystals;
			ConstructionItems = ConstructionItems + sign * r.ConstructionItems;
			return this;
		}

		/// <summary>
		/// Multiplies only positive amounts, each by k's amount of the same kind; zero and negative
		/// amounts stay as they are. k needs a factor for every positive kind: with k =
		/// FromMoney(2), own {Money 10, Uranium 4} becomes {Money 20, Uranium 0}.
		/// </summary>
		public void Accelerate(Resources k)
		{
			if (GoldMoney > 0)
				GoldMoney *= k.GoldMoney;
			if (Money > 0)
				Money *= k.Money;
			if (Uranium > 0)
				Uranium *= k.Uranium;
			if (Titanite > 0)
				Titanite *= k.Titanite;
			if (Biochips > 0)
				Biochips *= k.Biochips;
			if (BlackCrystals > 0)
				BlackCrystals *= k.BlackCrystals;
			if (ConstructionItems > 0)
				ConstructionItems *= k.ConstructionItems;
		}

		public static Resources Accelerate(Resources r, Resources k)
		{
			r = r.Clone();
			r.Accelerate(k);
			return r;
		}

		/// <summary>
		/// Multiplies every amount, negatives included, unlike Accelerate.
		/// </summary>
		public void Scale(double k)
		{
			GoldMoney *= k;
			Money *= k;
			Uranium *= k;
			Titanite *= k;
			Biochips *= k;
			BlackCrystals *= k;
			ConstructionItems *= k;
		}

		public static Resources Scale(Resources r, double k)
		{
			r = r.Clone();
			r.Scale(k);
			return r;
		}

		/// <summary>
		/// Rounds halves away from zero, so 2.5 becomes 3 and -2.5 becomes -3, not the 2 and -2 of
		/// Math.Round's default.
		/// </summary>
		public Resources Round()
		{
			Money = Math.Round(Money, MidpointRounding.AwayFromZero);
			Uranium = Math.Round(Uranium, MidpointRounding.AwayFromZero);
			Titanite = Math.Round(Titanite, MidpointRounding.AwayFromZero);
			Biochips = Math.Round(Biochips, MidpointRounding.AwayFromZero);
			BlackCrystals = Math.Round(BlackCrystals, MidpointRounding.AwayFromZero);
			GoldMoney = Math.Round(GoldMoney, MidpointRounding.AwayFromZero);
			ConstructionItems = Math.Round(ConstructionItems, MidpointRounding.AwayFromZero);
			return this;
		}

		/// <summary>
		/// Rounds toward positive infinity, so -1.5 becomes -1; returns this for chaining, while
		/// Floor returns nothing.
		/// </summary>
		public Resources Ceiling()
		{
			Money = Math.Ceiling(Money);
			Uranium = Math.Ceiling(Uranium);
			Titanite = Math.Ceiling(Titanite);
			Biochips = Math.Ceiling(Biochips);
			BlackCrystals = Math.Ceiling(BlackCrystals);
			GoldMoney = Math.Ceiling(GoldMoney);
			ConstructionItems = Math.Ceiling(ConstructionItems);
			return this;
		}

		public void Floor()
		{
			Money = Math.Floor(Money);
			Uranium = Math.Floor(Uranium);
			Titanite = Math.Floor(Titanite);
			Biochips = Math.Floor(Biochips);
			BlackCrystals = Math.Floor(BlackCrystals);
			GoldMoney = Math.Floor(GoldMoney);
			ConstructionItems = Math.Floor(ConstructionItems);
		}

		/// <summary>
		/// Every amount is double.MaxValue, so IsHuge is true and Capacity overflows to infinity;
		/// as a ThresholdMax bound it caps nothing.
		/// </summary>
		public static Resources GetMaxValue()
		{
			return new Resources(double.MaxValue, double.MaxValue, double.MaxValue, double.MaxValue, double.MaxValue, double.MaxValue, double.MaxValue);
		}

		public static Resources Round(Resources r)
		{
			r = r.Clone();
			r.Round();
			return r;
		}

		/// <summary>Снять значения которые меньше минимума</summary>
		public void ThresholdMin(Resources min)
		{
			GoldMoney = Math.Max(GoldMoney, min.GoldMoney);
			Money = Math.Max(Money, min.Money);
			Uranium = Math.Max(Uranium, min.Uranium);
			Titanite = Math.Max(Titanite, min.Titanite);
			Biochips = Math.Max(Biochips, min.Biochips);
			BlackCrystals = Math.Max(BlackCrystals, min.BlackCrystals);
			ConstructionItems = Math.Max(ConstructionItems, min.ConstructionItems);
		}

		/// <summary>Снять значения которые больше максимума</summary>
		public void ThresholdMax(Resources max)
		{
			GoldMoney = Math.Min(GoldMoney, max.GoldMoney);
			Money = Math.Min(Money, max.Money);
			Uranium = Math.Min(Uranium, max.Uranium);
			Titanite = Math.Min(Titanite, max.Titanite);
			Biochips = Math.Min(Biochips, max.Biochips);
			BlackCrystals = Math.Min(BlackCrystals, max.BlackCrystals);
			ConstructionItems = Math.Min(ConstructionItems, max.ConstructionItems);
		}

		/// <summary>
		/// Applies min before max, so where a min amount exceeds the max amount the max wins: min
		/// 10 and max 5 leave 5.
		/// </summary>
		public void Threshold(Resources min, Resources max)
		{
			ThresholdMin(min);
			ThresholdMax(max);
		}

		/// <summary>
		/// Plain sum of the seven amounts; negative amounts lower it.
		/// </summary>
		public double Capacity()
		{
			return GoldMoney + Money + Uranium + Titanite + Biochips + BlackCrystals + ConstructionItems;
		}

		public bool IsInvalid()
		{
			return IsNaN() || IsHuge() || IsNegative();
		}

		public bool IsNaN()
		{
			return double.IsNaN(GoldMoney) ||
				double.IsNaN(Money) ||
				double.IsNaN(Titanite) ||
				double.IsNaN(Uranium) ||
				double.IsNaN(Biochips) ||
				double.IsNaN(BlackCrystals) ||
				double.IsNaN(ConstructionItems);
		}

		/// <summary>
		/// The test is strict: 999,999,999 passes, while 1e9 counts as huge.
		/// </summary>
		public bool IsHuge()
		{
			return GoldMoney > 999999999 ||
				Money > 999999999 ||
				Titanite > 999999999 ||
				Uranium > 999999999 ||
				Biochips > 999999999 ||
				BlackCrystals > 999999999 ||
				ConstructionItems > 999999999;
		}

		/// <summary>
		/// Checks five kinds only; a negative GoldMoney or Money does not make the object negative
		/// or invalid.
		/// </summary>
		public bool IsNegative()
		{
			return Uranium < 0 || Titanite < 0 || Biochips < 0 || BlackCrystals < 0 || ConstructionItems < 0;
		}

		/// <summary>
		/// Tests the sum, not each kind: {Money 5, Uranium -5} is empty, while a NaN amount makes
		/// the sum NaN and the result false.
		/// </summary>
		public bool IsEmpty()
		{
			return Capacity() <= 0;
		}

		public bool MoreThenOneResource()
		{
			int count = 0;
			if (Money > 0)
			{
				count++;
			}
			if (Uranium > 0)
			{
				count++;
			}
			if (Titanite > 0)
			{
				count++;
			}
			if (GoldMoney > 0)
			{
				count++;
			}
			if (Biochips > 0)
			{
				count++;
			}
			if (BlackCrystals > 0)
			{
				count++;
			}
			if (ConstructionItems > 0)
			{
				count++;
			}
			return count > 1;
		}

		/// <summary>
		/// Requires the exact same runtime type, so an instance of a derived type never equals a
		/// plain Resources.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (ReferenceEquals(null, obj))
			{
				return false;
			}

			if (ReferenceEquals(this, obj))
			{
				return true;
			}

			if (obj.GetType() != GetType())
			{
				return false;
			}

			return Equals((Resources)obj);
		}

		/// <summary>
		/// Mixes each amount's hash by multiplying by 397 and XOR-ing, in field order, over the
		/// same fields Equals compares. The fields are public and mutable, so changing one after
		/// the object is stored as a hash key leaves it in the wrong bucket.
		/// </summary>
		public override int GetHashCode()
		{
			int result = GoldMoney.GetHashCode();
			result = (result * 397) ^ Money.GetHashCode();
			result = (result * 397) ^ Uranium.GetHashCode();
			result = (result * 397) ^ Titanite.GetHashCode();
			result = (result * 397) ^ Biochips.GetHashCode();
			result = (result * 397) ^ BlackCrystals.GetHashCode();
			result = (result * 397) ^ ConstructionItems.GetHashCode();
			return result;
		}

		/// <summary>
		/// Returns a scaled copy through Scale and leaves res unchanged; only the form res * k is
		/// defined, not k * res.
		/// </summary>
		public static Resources operator *(Resources res, double k)
		{
			return Scale(res, k);
		}

	}
}
