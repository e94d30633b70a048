using System;
using System.Globalization;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.Views.Base.Common.Bindings.Core;
using UnityEngine;

namespace Assets.Views.NGUI.Controls.Bindings
{
    /// <summary>
    /// Shows a quest or achievement icon whose sprite name is derived from an integer id read from
    /// the bound path.
    /// </summary>
    [AddComponentMenu("Braredex/Bindings/Achievement Quest Icon Binding")]
    public class AchievementQuestsBinding : Binding
    {
        private UISprite _uiSprite;
        protected Property<int> SpriteNameIndex;

        /// <summary>
        /// Fails at startup if no UISprite is on the same object, since every later change writes
        /// to it.
        /// </summary>
        protected override void OnAwake()
        {
            _uiSprite = gameObject.GetComponent<UISprite>();

            if (_uiSprite == null)
            {
                throw new NullReferenceException("UISprite == null");
            }
        }

        protected override void Bind()
        {            
            // A missing property leaves the binding inert; OnChange then returns early and the
            // sprite keeps its current frame.
            SpriteNameIndex = FindProperty<int>(Path);
           if(SpriteNameIndex != null )
            SpriteNameIndex.OnChange += OnChange;
        }

        protected override void Unbind()
        {
            this.Unsubscribe(ref SpriteNameIndex);
        }

        protected override void OnChange()
        {
            if (SpriteNameIndex == null)
            {
                return;
            }
            int index = SpriteNameIndex.Value;
            _uiSprite.spriteName = GetSpriteName(index);
            base.OnChange();
        }

        /// <summary>
        /// The ifs below run before the switch and any later match overrides an earlier one, so a
        /// switch case wins over an if for the same id.
        /// </summary>
        protected virtual string GetSpriteName(int id)
        {
            string result = string.Empty;

            //trade
            if (id == 0 || id == 1)//Do not take part in the exchange of resources
                result = "0_1";
            if (id == 10 || id == 24)//Take part in resource exchange
                result = "10_24";

            //raid
            if (id == 3 || id == 2)
                result = "2_3";
            if (id == 11 || id == 25)
                result = "11_25";
            if (id == 12 || id == 13 || id == 23)//attack enemy player units
                result = "12_13";

            //alliance
            if (id == 9 || id == 26)
                result = "9_26";

            //Trading rounds
            if (id == 28)
                result = "caravan";
            if (id == 30)
                result = "14051_14060";
            if (id == 29)
                result = "14041_14050";

            //Volley BOMB
            if (id == 32)
                result = "110_157";

            // Ids above 200000 are folded back by that offset before the switch, e.g. 200157
            // becomes 157 and maps to "110_157". An id of exactly 200000 gives a diff of 0 and is
            // left unchanged.
            int diff = id - 200000;
            if (diff > 0) id = diff;
            switch (id)
            {
                //Volley BOMB
                case 157:
                case 160001:
                    result = "110_157";
                    break;
                //hunting
                case 14000:
                case 14001:
                case 14002:
                case 14003:
                case 14004:
                    result = "12_13";
                    break;
                //wagon
                case 16030:
                case 16031:
                case 16032:
                case 16033:
                case 16034:
                case 179://Christmas
                    result = "caravan";
                    break;
                //resources
                case 13080:
                case 13081:
                case 13082:
                case 13083:
                case 13084:
                    result = "2_3";
                    break;
                //mercenaries
                case 16041:
                case 16042:
                case 16043:
                case 16044:
                case 16045:
                case 16046:
                case 16047:
                case 16048:
                case 16049:
                case 16050:
                    result = "14041_14050";
                    break;
                case 16051:
                case 16052:
                case 16053:
                case 16054:
                case 16055:
                case 16056:
                case 16057:
                case 16058:
                case 16059:
                case 16060:
                    result = "14051_14060";
                    break;
                case 180://Valentine's day - like end wagon
                case 1636://valentina - The cupids arrows
                case 1637://valentina - Unicorn racing track
                case 1638://valentina - Burning heart day	
                case 1639://valentina - Chocolate basement
                case 1640://valentina - Carnival of love	
                case 1641://valentina - Pink Champion 
                    result = "180_1636_1641";
                    break;
                case 14035://easter basket with eggs
                case 14036:
                case 14037:
                case 14038:
                case 14039:
                    result = "0_1";
                    break;
                case 160003:
                    result = "8";
                    break;
                case 70751://School
                case 70753:
                case 70754:
                    // Returns directly, so this icon is the only one without the "q_" prefix.
                    return "engineers_icon";
                //Win Raids	
                case 70001:
                case 70002:
                    result = "129";//Win rate
                    break;
                //Win the raid on vechicles
                case 70004:
                case 70003:
                    result = "120";//Tractor
                    break;
                //Win the raid on all vehicles
                case 70005://Win the raid on aircraft
                case 70006://Win the raid on ground vehicles
                    result = "139";//Air attack
                    break;
                //Win alliance raid
                case 70007://Win the Alliance raid on air units
                case 70008://Win the Alliance raid on ground units
                    result = "150";
                    break;
                //campaign
                case 120://завоевание сектора
                case 129://prize winner
                case 139://prize winner
                case 150://prize winner
                case 110:
                case 160000:
                case 160002://campaign
                case -1://campaign
                    result = "raid";
                    break;
                case 128: //Christmas
                case 183: //New Year - Build a cave
                    result = "128_183";
                    break;
                //New Year - quest to win a raid on the mainland, but the ruins, individual and alliance (first reward)
                case 170:
                case 171:
                case 172:
                    result = "170_171_172";
                    break;
                default: break;
            }

            // Unmatched ids fall back to the id itself, e.g. 42 gives "q_42". After the offset
            // fold, this uses the folded id.
            if (result.Equals(string.Empty)) result = id.ToString(CultureInfo.InvariantCulture);

            // result is never empty at this point because the line above fills it, so "q_12_13" is
            // never reached.
            return !result.Equals(string.Empty) ? $"{"q_"}{result}" : "q_12_13";
        }
    }
}
