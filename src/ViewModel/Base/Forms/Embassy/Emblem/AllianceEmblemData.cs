/*
 * Stores an alliance emblem as background, logo and colour ids plus an alliance id, and converts
 * the ids to and from a text form. The getter writes the ids in the order background, logo,
 * colour. The setter reads numbers back in that same order, so each id lands in its own slot. Ids
 * that were never set stay at -1.
 */
using System;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Static;

namespace Assets.ViewModel.Base.Forms.Embassy.Emblem
{
	public class AllianceEmblemData
	{
		private int _backgroundId = -1;
		private int _colorId = -1;
		private int _logoId = -1;
		private const string AllianceEmblemStringFormat = "bg:{0},img:{1},col:{2}";

		public AllianceEmblemData()
		{
			
		}

		public AllianceEmblemData Set(int backgroundId, int colorId, int logoId)
		{
			BackgroundId = backgroundId;
			ColorId = colorId;
			LogoId = logoId;
			return this;
		}

        public AllianceEmblemData Set(string emblemString, long allianceId)
		{
            AllianceEmblemString = emblemString;
			AllianceId = allianceId;
			return this;
		}

		public int LogoId
		{
			get { return _logoId; }
			set { _logoId = value; }
		}

		public int BackgroundId
		{
			get { return _backgroundId; }
			set { _backgroundId = value; }
		}

		public int ColorId
		{
			get { return _colorId; }
			set { _colorId = value; }
		}

		public string AllianceEmblemString
		{
			get { return string.Format(AllianceEmblemStringFormat, _backgroundId, _logoId, _colorId); }
			set
			{
				if (string.IsNullOrEmpty(value))
					throw new ArgumentException("Invalid emblem data");
				int numIndex = 0;
				int startNumber = -1;
				int numLength = 0;
				// Scanning starts just after the first colon, or at the start if there is none.
				// Numbers are assigned by position, not by label: "bg:3,img:12,col:5" gives
				// background 3, logo 12 and colour 5. Looping up to value.Length inclusive flushes
				// a number that ends the string. A fourth number is ignored.
				for (int i = value.IndexOf(':') + 1; i >= 0 && i <= value.Length; i++)
				{
					if ((i < value.Length) && Char.IsDigit(value[i]))
					{
						if (startNumber == -1)
							startNumber = i;
						numLength++;
						continue;
					}
					if(startNumber == -1)
						continue;
					int parsedValue;
					if (!Int32.TryParse(value.Substring(startNumber, numLength), out parsedValue))
					{
						continue;
					}
					startNumber = -1;
					numLength = 0;
					switch (numIndex)
					{
						case 0:
							this.BackgroundId = parsedValue;
							break;
						case 1:
							this.LogoId = parsedValue;
							break;
						case 2:
							this.ColorId = parsedValue;
							break;
					}
					numIndex++;
				}
			}
		}

		public long AllianceId { get; set; }
	}
}
