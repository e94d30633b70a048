/*
 * Holds ad-targeting data: gender, a debug flag, keywords, custom key/value targets, an optional
 * birth date and a location. The collections start empty, and latitude, longitude and altitude
 * stay 0 until SetLocation is called.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

namespace Assets.Dependencies.Advertising.MAT
{
	public class MATAdMetadata
	{
		public MATAdGender Gender;
		public bool DebugMode;
		public HashSet<string> Keywords;
		public Dictionary<string, string> CustomTargets;

		public MATAdMetadata()
		{
			Gender = MATAdGender.UNKNOWN;
			DebugMode = false;
			Keywords = new HashSet<string>();
			CustomTargets = new Dictionary<string, string>();
		}

		public DateTime? BirthDate { get; private set; }
		public float Latitude { get; private set; }
		public float Longitude { get; private set; }
		public float Altitude { get; private set; }

		public void SetBirthDate(DateTime? birthDate) {
			this.BirthDate = birthDate;
		}

		public void SetBirthDate(int year, int month, int day) {
			// DateTime throws ArgumentOutOfRangeException for an impossible date, such as month 13
			// or 30 February.
			this.BirthDate = new DateTime(year, month, day);
		}

		public void AddKeyword(string keyword) {
			// Keywords is a public field that a caller may have set to null, so it is recreated
			// here. The set ignores duplicate keywords.
			if (this.Keywords == null) this.Keywords = new HashSet<string>();
			this.Keywords.Add(keyword);
		}

		public void SetLocation(float latitude, float longitude, float altitude) {
			this.Latitude = latitude;
			this.Longitude = longitude;
			this.Altitude = altitude;
		}
	}
}
