/*
 * Shows a searchable grid of emoji buttons and returns the one the user clicks. The constructor
 * fills the grid from the full table. Each change to the search box rebuilds the grid from the
 * entries whose keywords contain the typed text. A click stores the emoji in SelectedEmoji, sets
 * DialogResult to true and closes the window, while Enter closes it with DialogResult false. Both
 * paths set DialogResult, which WPF accepts only on a window opened with ShowDialog, so callers
 * read SelectedEmoji after ShowDialog returns true.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MarkupCustom
{
    /// <summary>
    /// Interaction logic for EmojiPickerWindow.xaml
    /// </summary>
    public partial class EmojiPickerWindow : Window
    {
        /// <summary>
        /// Stays null until EmojiButton_Click sets it, so it is still null if the window closes
        /// through Enter or the title bar. It holds the exact Text of the clicked button, so
        /// multi-codepoint sequences such as skin-tone or joined emoji come back whole.
        /// </summary>
        public string SelectedEmoji { get; private set; }

        /// <summary>
        /// The table's order is the display order, both when the grid is unfiltered and when it is
        /// filtered, since neither path sorts. The same emoji can appear in several entries with
        /// different keywords, and each entry becomes its own button. For example, two entries for
        /// the thinking face both list "ponder", so searching "ponder" shows two identical buttons.
        /// The field is readonly but the list itself is not copied or locked, so anything added to
        /// it later would appear the next time the grid is rebuilt.
        /// </summary>
        private readonly List<(string Emoji, string[] Keywords)> AllEmojis = new List<(string, string[])>
        {
            ("😊", new[] { "smile", "happy", "joy" }),
            ("😂", new[] { "laugh", "tears of joy", "lol" }),
            ("❤️", new[] { "heart", "love", "red heart" }),
            ("👍", new[] { "thumbs up", "like", "agree" }),
            ("🙏", new[] { "pray", "thanks", "high five", "folded hands" }),
            ("🤔", new[] { "think", "ponder", "hmm", "thinking face" }),
            ("👋", new[] { "wave", "hello", "goodbye", "waving hand" }),
            ("🥰", new[] { "smiling face with hearts", "in love", "affection" }),
            ("🤩", new[] { "star-struck", "amazed", "wow", "starry eyes" }),
            ("🥳", new[] { "partying face", "celebrate", "party" }),
            ("🥺", new[] { "pleading face", "begging", "cute", "puppy eyes" }),
            ("😬", new[] { "grimacing face", "awkward", "nervous" }),
            ("🤭", new[] { "hand over mouth", "oops", "shocked", "giggle" }),
            ("🧐", new[] { "face with monocle", "inspect", "curious", "sophisticated" }),
            ("🤓", new[] { "nerd face", "geek", "smart", "studious" }),
            ("😇", new[] { "smiling face with halo", "angel", "innocent" }),
            ("🤡", new[] { "clown face", "silly", "joker" }),
            ("🤥", new[] { "lying face", "liar", "Pinocchio" }),
            ("🤫", new[] { "shushing face", "quiet", "secret" }),
            ("🤯", new[] { "exploding head", "mind blown", "shock", "surprise" }),
            ("🥶", new[] { "cold face", "freezing", "brr" }),
            ("🥵", new[] { "hot face", "sweating", "heatwave" }),
            ("🥴", new[] { "woozy face", "drunk", "dizzy", "confused" }),
            ("😵", new[] { "dizzy face", "faint", "unconscious" }),
            ("🤢", new[] { "nauseated face", "sick", "vomit", "disgusted" }),
            ("🤮", new[] { "vomiting face", "sick", "throw up" }),
            ("🤧", new[] { "sneezing face", "allergies", "cold" }),
            ("🤠", new[] { "cowboy hat face", "yeehaw", "western" }),
            ("🤑", new[] { "money-mouth face", "rich", "greedy", "money" }),
            ("😈", new[] { "smiling face with horns", "devil", "mischievous" }),
            ("🤖", new[] { "robot face", "AI", "android" }),
            ("👽", new[] { "alien", "UFO", "extraterrestrial" }),
            ("👻", new[] { "ghost", "spooky", "spirit" }),
            ("💩", new[] { "pile of poo", "poop", "funny", "scope creep" }),
            ("💀", new[] { "skull", "death", "danger", "Halloween" }),
            ("😢", new[] { "sad", "cry", "upset" }),
            ("😞", new[] { "disappointed face", "unhappy" }),
            ("😟", new[] { "worried face", "anxious", "concerned" }),
            ("😥", new[] { "sad but relieved face", "phew", "stressed" }),
            ("😩", new[] { "weary face", "tired", "exhausted" }),
            ("😫", new[] { "tired face", "sleepy", "drained" }),
            ("😴", new[] { "sleeping face", "asleep", "zzzz" }),
            ("🤤", new[] { "drooling face", "hungry", "desire" }),
            ("😤", new[] { "face with steam from nose", "frustrated", "triumph" }),
            ("😠", new[] { "angry face", "furious" }),
            ("😡", new[] { "pouting face", "mad", "grumpy" }),
            ("🤬", new[] { "face with symbols on mouth", "cursing", "angry" }),
            ("🎉", new[] { "party", "celebrate", "confetti", "party popper" }),
            ("🚀", new[] { "rocket", "launch", "space", "fast" }),
            ("🔥", new[] { "fire", "hot", "lit", "awesome" }),
            ("💯", new[] { "hundred", "perfect", "score", "100 points" }),
            ("✨", new[] { "sparkle", "magic", "star", "glitter" }),
            ("😎", new[] { "cool", "sunglasses", "swag" }),
            ("🙌", new[] { "raise hands", "celebrate", "hooray", "praise" }),
            ("💡", new[] { "idea", "lightbulb", "brainstorm" }),
            ("🐶", new[] { "dog", "puppy" }),
            ("🐱", new[] { "cat", "kitten" }),
            ("🍎", new[] { "apple", "fruit", "healthy" }),
            ("🍕", new[] { "pizza", "food", "yum" }),
            ("☀️", new[] { "sun", "weather", "sunny" }),
            ("☔", new[] { "umbrella", "rain", "shelter" }),
            ("🌍", new[] { "earth", "world", "globe" }),
            ("⏰", new[] { "clock", "time", "alarm" }),
            ("💰", new[] { "money", "cash", "finance" }),
            ("💻", new[] { "computer", "laptop", "tech" }),
            ("📚", new[] { "books", "reading", "study" }),
            ("📍", new[] { "pin", "location", "map", "round pushpin" }),
            ("✅", new[] { "check", "tick", "done", "check mark" }),
            ("❌", new[] { "cross", "x", "cancel", "cross mark" }),
            ("✉️", new[] { "email", "mail", "message" }),
            ("📞", new[] { "phone", "call", "telephone" }),
            ("🗑️", new[] { "trash", "bin", "delete", "wastebasket" }),
            ("📅", new[] { "calendar", "date", "schedule" }),
            ("📊", new[] { "chart", "graph", "stats", "data" }),
            ("🔑", new[] { "key", "access", "solution" }),
            ("🔗", new[] { "link", "chain", "connect" }),
            ("✏️", new[] { "pencil", "edit", "write" }),
            ("📁", new[] { "folder", "file folder", "directory" }),
            ("⬆️", new[] { "up arrow", "increase", "up" }),
            ("⬇️", new[] { "down arrow", "decrease", "down" }),
            ("⬅️", new[] { "left arrow", "previous", "left" }),
            ("➡️", new[] { "right arrow", "next", "right" }),
            ("⭐", new[] { "star", "favorite", "rating" }),
            ("💬", new[] { "speech bubble", "chat", "message" }),
            ("👎", new[] { "thumbs down", "dislike", "disagree" }),
            ("❓", new[] { "question mark", "query", "unknown" }),
            ("❕", new[] { "exclamation mark", "warning", "attention" }),
            ("🎶", new[] { "musical notes", "music", "song" }),
            ("📷", new[] { "camera", "photo", "picture" }),
            ("📧", new[] { "e-mail symbol", "email" }),
            ("📎", new[] { "paperclip", "attachment" }),
            ("🔎", new[] { "magnifying glass right", "search", "zoom" }),
            ("🔒", new[] { "locked", "secure", "private" }),
            ("🔓", new[] { "unlocked", "open", "public" }),
            ("💖", new[] { "sparkling heart", "love", "affection" }),
            ("👀", new[] { "eyes", "look", "watching", "attention" }),
            ("🤷‍♀️", new[] { "woman shrugging", "shrug", "dunno", "indifferent" }),
            ("🤦‍♀️", new[] { "woman facepalming", "facepalm", "embarrassed", "disbelief" }),
            ("🤔", new[] { "thinking face", "ponder", "hmm" }),
            ("🤷‍♂️", new[] { "man shrugging", "shrug", "dunno" }),
            ("🤦‍♂️", new[] { "man facepalming", "facepalm", "embarrassed" }),
            ("🥺", new[] { "pleading face", "beg", "sad eyes" }),
            ("🙃", new[] { "upside-down face", "sarcasm", "playful" }),
            ("🙄", new[] { "rolling eyes", "sarcasm", "annoyed" }),
            ("😬", new[] { "grimacing face", "awkward", "nervous" }),
            ("🤫", new[] { "shushing face", "quiet", "secret" }),
            ("🤥", new[] { "lying face", "Pinocchio" }),
            ("🤤", new[] { "drooling face", "hungry", "desire" }),
            ("🥳", new[] { "partying face", "celebrate" }),
            ("🥰", new[] { "smiling face with hearts", "love" }),
            ("🤩", new[] { "star-struck", "amazed" }),
            ("🤨", new[] { "face with raised eyebrow", "suspicious", "skeptical" }),
            ("🤯", new[] { "exploding head", "mind blown" }),
            ("🤠", new[] { "cowboy hat face", "yeehaw" }),
            ("🤑", new[] { "money-mouth face", "rich", "greedy" }),
            ("😵‍💫", new[] { "face with spiral eyes", "dizzy", "confused" }),
            ("😮‍💨", new[] { "face exhaling", "sigh", "relief", "tired" }),
            ("🫠", new[] { "melting face", "embarrassed", "overwhelmed" }),
            ("🫡", new[] { "saluting face", "yes sir", "respect" }),
            ("🥹", new[] { "face with tears of joy and pleading eyes", "grateful", "emotional" }),
            ("🫶", new[] { "heart hands", "love", "support" }),
            ("🩷", new[] { "pink heart", "love", "cute" }),
            ("🩵", new[] { "light blue heart", "love", "calm" }),
            ("🩶", new[] { "grey heart", "sad", "neutral" }),
            ("🤎", new[] { "brown heart", "earthy", "warm" }),
            ("🖤", new[] { "black heart", "dark", "sad" }),
            ("🤍", new[] { "white heart", "pure", "innocent" }),
            ("🧡", new[] { "orange heart", "friendship", "warmth" }),
            ("💛", new[] { "yellow heart", "happiness", "joy" }),
            ("💚", new[] { "green heart", "nature", "jealousy" }),
            ("💙", new[] { "blue heart", "trust", "loyalty" }),
            ("💜", new[] { "purple heart", "compassion", "luxury" }),
            ("💔", new[] { "broken heart", "sadness", "breakup" }),
            ("💯", new[] { "hundred points symbol", "perfect" }),
            ("💪", new[] { "flexed biceps", "strong", "power" }),
            ("🤞", new[] { "crossed fingers", "hope", "good luck" }),
            ("🤙", new[] { "call me hand", "hang loose", "hello" }),
            ("✌️", new[] { "victory hand", "peace", "two" }),
            ("🤘", new[] { "sign of the horns", "rock and roll" }),
            ("👌", new[] { "OK hand", "perfect", "okay" }),
            ("🤌", new[] { "pinched fingers", "Italian hand gesture", "perfection" }),
            ("🤌🏻", new[] { "pinched fingers: light skin tone" }),
            ("🤌🏼", new[] { "pinched fingers: medium-light skin tone" }),
            ("🤌🏽", new[] { "pinched fingers: medium skin tone" }),
            ("🤌🏾", new[] { "pinched fingers: medium-dark skin tone" }),
            ("🤌🏿", new[] { "pinched fingers: dark skin tone" }),
            ("🖕", new[] { "middle finger", "flipping the bird" }),
            ("✍️", new[] { "writing hand", "signature", "compose" }),
            ("💅", new[] { "nail polish", "beauty", "glamorous" }),
            ("🤳", new[] { "selfie", "phone", "picture" }),
            ("👯‍♀️", new[] { "women with bunny ears", "dancing", "party" }),
            ("👯‍♂️", new[] { "men with bunny ears", "dancing", "party" }),
            ("💃", new[] { "woman dancing", "dancer", "party" }),
            ("🕺", new[] { "man dancing", "dancer", "party" }),
            ("🗣️", new[] { "speaking head", "talk", "loud" }),
            ("👂", new[] { "ear", "listen", "hear" }),
            ("👃", new[] { "nose", "smell" }),
            ("👣", new[] { "footprints", "walk", "tracks" }),
            ("👀", new[] { "eyes", "watching" }),
            ("👅", new[] { "tongue", "taste", "playful" }),
            ("💋", new[] { "kiss mark", "love", "lipstick" }),
            ("🧠", new[] { "brain", "smart", "thinking" }),
            ("🦠", new[] { "microbe", "virus", "germ" }),
            ("🌳", new[] { "tree", "nature", "forest" }),
            ("🌸", new[] { "cherry blossom", "flower", "spring" }),
            ("🌼", new[] { "blossom", "flower" }),
            ("🌻", new[] { "sunflower", "summer", "bright" }),
            ("🌷", new[] { "tulip", "flower" }),
            ("🍂", new[] { "fallen leaf", "autumn", "fall" }),
            ("🍁", new[] { "maple leaf", "Canada", "autumn" }),
            ("🍄", new[] { "mushroom", "fungi" }),
            ("🌵", new[] { "cactus", "desert" }),
            ("🌴", new[] { "palm tree", "beach", "tropical" }),
            ("🌊", new[] { "wave", "ocean", "beach" }),
            ("🌙", new[] { "crescent moon", "night", "sleep" }),
            ("🌟", new[] { "glowing star", "sparkle", "wish" }),
            ("⚡", new[] { "high voltage", "lightning", "power" }),
            ("🌈", new[] { "rainbow", "happy", "colorful" }),
            ("☔", new[] { "umbrella", "rain" }),
            ("☁️", new[] { "cloud", "weather" }),
            ("🌨️", new[] { "cloud with snow", "snow" }),
            ("⛈️", new[] { "cloud with lightning and rain", "storm" }),
            ("🌞", new[] { "sun with face", "sunny", "happy" }),
            ("🌬️", new[] { "wind face", "windy" }),
            ("🌀", new[] { "cyclone", "swirl" }),
            ("💥", new[] { "collision", "boom", "explosion" }),
            ("💫", new[] { "dizzy", "starry" }),
            ("🫧", new[] { "bubbles", "clean", "fun" }),
            ("💦", new[] { "sweat droplets", "hot", "nervous" }),
            ("💨", new[] { "dashing away", "poof" }),
            ("💨", new[] { "fart", "smell" }),
            ("💩", new[] { "pile of poo", "poop" }),
            ("🦄", new[] { "unicorn", "magic", "fantasy" }),
            ("🦁", new[] { "lion face", "king", "brave" }),
            ("🐯", new[] { "tiger face", "fierce" }),
            ("🐼", new[] { "panda face", "cute" }),
            ("🐻", new[] { "bear face", "cuddly" }),
            ("🐨", new[] { "koala", "cute" }),
            ("🐰", new[] { "rabbit face", "bunny" }),
            ("🦊", new[] { "fox face", "clever" }),
            ("🐱", new[] { "cat face", "kitten" }),
            ("🐶", new[] { "dog face", "puppy" }),
            ("🐹", new[] { "hamster face" }),
            ("🐭", new[] { "mouse face" }),
            ("🐻‍❄️", new[] { "polar bear" }),
            ("🐺", new[] { "wolf" }),
            ("🐮", new[] { "cow face" }),
            ("🐷", new[] { "pig face" }),
            ("🐸", new[] { "frog face" }),
            ("🐵", new[] { "monkey face" }),
            ("🐒", new[] { "monkey" }),
            ("🦍", new[] { "gorilla" }),
            ("🦉", new[] { "owl", "wise" }),
            ("🐔", new[] { "chicken" }),
            ("🐦", new[] { "bird" }),
            ("🐧", new[] { "penguin" }),
            ("🦆", new[] { "duck" }),
            ("🦅", new[] { "eagle" }),
            ("🕊️", new[] { "dove of peace", "peace" }),
            ("🐠", new[] { "tropical fish" }),
            ("🐬", new[] { "dolphin" }),
            ("🐳", new[] { "spouting whale" }),
            ("🦈", new[] { "shark" }),
            ("🐙", new[] { "octopus" }),
            ("🦀", new[] { "crab" }),
            ("🦞", new[] { "lobster" }),
            ("🦐", new[] { "shrimp" }),
            ("🦑", new[] { "squid" }),
            ("🐌", new[] { "snail" }),
            ("🦋", new[] { "butterfly" }),
            ("🐛", new[] { "bug" }),
            ("🐜", new[] { "ant" }),
            ("🐝", new[] { "honeybee" }),
            ("🐞", new[] { "lady beetle" }),
            ("🕷️", new[] { "spider" }),
            ("🕸️", new[] { "spider web" }),
            ("🦂", new[] { "scorpion" }),
            ("🐍", new[] { "snake" }),
            ("🦎", new[] { "lizard" }),
            ("🦖", new[] { "T-Rex" }),
            ("🦕", new[] { "sauropod" }),
            ("🐢", new[] { "turtle" }),
            ("🐊", new[] { "crocodile" }),
            ("🐅", new[] { "tiger" }),
            ("🐆", new[] { "leopard" }),
            ("🦓", new[] { "zebra" }),
            ("🐘", new[] { "elephant" }),
            ("🦏", new[] { "rhinoceros" }),
            ("🦒", new[] { "giraffe" }),
            ("🐪", new[] { "camel" }),
            ("🐫", new[] { "two-hump camel" }),
            ("🦙", new[] { "llama" }),
            ("🦘", new[] { "kangaroo" }),
            ("🦥", new[] { "sloth" }),
            ("🦦", new[] { "otter" }),
            ("🦨", new[] { "skunk" }),
            ("🦡", new[] { "badger" }),
            ("🐥", new[] { "front-facing baby chick" }),
            ("🐣", new[] { "hatching chick" }),
            ("🐤", new[] { "baby chick" }),
            ("🦢", new[] { "swan" }),
            ("🕊️", new[] { "dove" }),
            ("🦩", new[] { "flamingo" }),
            ("🦚", new[] { "peacock" }),
            ("🦜", new[] { "parrot" }),
            ("🦉", new[] { "owl" }),
            ("🦃", new[] { "turkey" }),
            ("🐓", new[] { "rooster" }),
            ("🌲", new[] { "evergreen tree" }),
            ("🌳", new[] { "deciduous tree" }),
            ("🪵", new[] { "wood" }),
            ("🎋", new[] { "tanabata tree" }),
            ("🌾", new[] { "sheaf of rice" }),
            ("🌿", new[] { "herb" }),
            ("☘️", new[] { "shamrock" }),
            ("🍀", new[] { "four leaf clover" }),
            ("🍄", new[] { "mushroom" }),
            ("🌰", new[] { "chestnut" }),
            ("🫘", new[] { "beans" }),
            ("🌎", new[] { "earth Americas" }),
            ("🌏", new[] { "earth Asia-Australia" }),
            ("🌍", new[] { "earth Europe-Africa" }),
            ("🌕", new[] { "full moon" }),
            ("🌖", new[] { "waning gibbous moon" }),
            ("🌗", new[] { "last quarter moon" }),
            ("🌘", new[] { "waning crescent moon" }),
            ("🌑", new[] { "new moon" }),
            ("🌒", new[] { "waxing crescent moon" }),
            ("🌓", new[] { "first quarter moon" }),
            ("🌔", new[] { "waxing gibbous moon" }),
            ("🌚", new[] { "new moon face" }),
            ("🌝", new[] { "full moon face" }),
            ("🌞", new[] { "sun with face" }),
            ("⭐", new[] { "star" }),
            ("🌟", new[] { "glowing star" }),
            ("💫", new[] { "dizzy" }),
            ("✨", new[] { "sparkles" }),
            ("⚡", new[] { "high voltage" }),
            ("🔥", new[] { "fire" }),
            ("💥", new[] { "collision" }),
            ("☄️", new[] { "comet" }),
            ("☀️", new[] { "sun" }),
            ("🌈", new[] { "rainbow" }),
            ("☁️", new[] { "cloud" }),
            ("⛅", new[] { "sun behind cloud" }),
            ("⛈️", new[] { "cloud with lightning and rain" }),
            ("🌬️", new[] { "wind face" }),
            ("☔", new[] { "umbrella with rain drops" }),
            ("💧", new[] { "droplet" }),
            ("💦", new[] { "sweat droplets" }),
            ("🌊", new[] { "water wave" }),
            ("🍏", new[] { "green apple" }),
            ("🍎", new[] { "red apple" }),
            ("🍐", new[] { "pear" }),
            ("🍊", new[] { "tangerine" }),
            ("🍋", new[] { "lemon" }),
            ("🍌", new[] { "banana" }),
            ("🍉", new[] { "watermelon" }),
            ("🍇", new[] { "grapes" }),
            ("🍓", new[] { "strawberry" }),
            ("🫐", new[] { "blueberries" }),
            ("🍈", new[] { "melon" }),
            ("🍒", new[] { "cherries" }),
            ("🍑", new[] { "peach" }),
            ("🥭", new[] { "mango" }),
            ("🍍", new[] { "pineapple" }),
            ("🥥", new[] { "coconut" }),
            ("🥝", new[] { "kiwi fruit" }),
            ("🍅", new[] { "tomato" }),
            ("🍆", new[] { "eggplant" }),
            ("🥑", new[] { "avocado" }),
            ("🥦", new[] { "broccoli" }),
            ("🥬", new[] { "leafy green" }),
            ("🥒", new[] { "cucumber" }),
            ("🌶️", new[] { "hot pepper" }),
            ("🫑", new[] { "bell pepper" }),
            ("🌽", new[] { "ear of corn" }),
            ("🥕", new[] { "carrot" }),
            ("🫒", new[] { "olive" }),
            ("🥔", new[] { "potato" }),
            ("🍠", new[] { "roasted sweet potato" }),
            ("🥐", new[] { "croissant" }),
            ("🍞", new[] { "toasted bread" }),
            ("🥖", new[] { "baguette bread" }),
            ("🥨", new[] { "pretzel" }),
            ("🧀", new[] { "cheese wedge" }),
            ("🥚", new[] { "egg" }),
            ("🍳", new[] { "cooking" }),
            ("🧈", new[] { "butter" }),
            ("🥞", new[] { "pancakes" }),
            ("🧇", new[] { "waffle" }),
            ("🥓", new[] { "bacon" }),
            ("🥩", new[] { "cut of meat" }),
            ("🍗", new[] { "poultry leg" }),
            ("🍖", new[] { "meat on bone" }),
            ("🌭", new[] { "hot dog" }),
            ("🍔", new[] { "hamburger" }),
            ("🍟", new[] { "french fries" }),
            ("🍕", new[] { "pizza" }),
            ("🥪", new[] { "sandwich" }),
            ("🥙", new[] { "stuffed flatbread" }),
            ("🧆", new[] { "falafel" }),
            ("🌮", new[] { "taco" }),
            ("🌯", new[] { "burrito" }),
            ("🥗", new[] { "green salad" }),
            ("🍝", new[] { "spaghetti" }),
            ("🍜", new[] { "steaming bowl" }),
            ("🍲", new[] { "pot of food" }),
            ("🥘", new[] { "shallow pan of food" }),
            ("🍛", new[] { "curry rice" }),
            ("🍣", new[] { "sushi" }),
            ("🍱", new[] { "bento box" }),
            ("🥟", new[] { "dumpling" }),
            ("🦪", new[] { "oyster" }),
            ("🍤", new[] { "fried shrimp" }),
            ("🍙", new[] { "rice ball" }),
            ("🍚", new[] { "cooked rice" }),
            ("🍘", new[] { "rice cracker" }),
            ("🍥", new[] { "fish cake with swirl" }),
            ("🥮", new[] { "moon cake" }),
            ("🍢", new[] { "oden" }),
            ("🍡", new[] { "dango" }),
            ("🍧", new[] { "shaved ice" }),
            ("🍨", new[] { "ice cream" }),
            ("🍦", new[] { "soft ice cream" }),
            ("🥧", new[] { "pie" }),
            ("🧁", new[] { "cupcake" }),
            ("🍰", new[] { "shortcake" }),
            ("🎂", new[] { "birthday cake" }),
            ("🍮", new[] { "custard" }),
            ("🍭", new[] { "lollipop" }),
            ("🍬", new[] { "candy" }),
            ("🍫", new[] { "chocolate bar" }),
            ("🍿", new[] { "popcorn" }),
            ("🍩", new[] { "doughnut" }),
            ("🍪", new[] { "cookie" }),
            ("🥛", new[] { "glass of milk" }),
            ("🍼", new[] { "baby bottle" }),
            ("☕", new[] { "hot beverage" }),
            ("🍵", new[] { "teacup without handle" }),
            ("🍶", new[] { "sake" }),
            ("🍾", new[] { "bottle with popping cork" }),
            ("🍷", new[] { "wine glass" }),
            ("🍸", new[] { "cocktail glass" }),
            ("🍹", new[] { "tropical drink" }),
            ("🍺", new[] { "beer mug" }),
            ("🍻", new[] { "clinking beer mugs" }),
            ("🥂", new[] { "clinking glasses" }),
            ("🥃", new[] { "tumbler glass" }),
            ("🥤", new[] { "cup with straw" }),
            ("🧋", new[] { "bubble tea" }),
            ("🫗", new[] { "pouring liquid" }),
            ("🧊", new[] { "ice" }),
            ("🥢", new[] { "chopsticks" }),
            ("🥄", new[] { "spoon" }),
            ("🍴", new[] { "fork and knife" }),
            ("🍽️", new[] { "fork and knife with plate" }),
            ("🏺", new[] { "amphora" }),
        };

        /// <summary>
        /// Builds the window with every entry in table order and puts keyboard focus in the search
        /// box, so the user can start typing right away.
        /// </summary>
        public EmojiPickerWindow()
        {
            // Must run first, because EmojiWrapPanel and SearchTextBox are created by the XAML
            // load and would be null for the next two lines without it.
            InitializeComponent();
            // Only the emoji strings are passed on, since keywords matter only to the search
            // filter. PopulateEmojis never sees the tuples.
            PopulateEmojis(AllEmojis.Select(e => e.Emoji).ToList());
            // Focus is requested after the buttons exist, so keyboard input goes to the search box
            // and not to the first emoji button.
            SearchTextBox.Focus();
        }

        /// <summary>
        /// Rebuilds the panel so that it holds exactly one button per string in the list, in list
        /// order. Duplicate strings give duplicate buttons, and an empty list leaves the panel
        /// empty. Both the constructor and the search handler call it, and each call creates new
        /// button objects instead of reusing the old ones.
        /// </summary>
        private void PopulateEmojis(List<string> emojisToDisplay)
        {
            // Clearing first is what makes each search replace the shown set. Without it, every
            // keystroke would add its matches after the previous results.
            EmojiWrapPanel.Children.Clear();
            // The loop does no deduplication or validation. Each string is placed as given,
            // including sequences that render as one glyph but span several chars.
            foreach (var emojiText in emojisToDisplay)
            {
                // The content is an Emoji.Wpf.TextBlock and not a plain string. EmojiButton_Click
                // casts Content back to this exact type, so changing the content type here means
                // changing that cast too. FindResource throws if "ToolbarButtonStyle" cannot be
                // found from this window, which would stop the window from being built.
                Button emojiButton = new()
                {
                    Content = new Emoji.Wpf.TextBlock
                    {
                        Text = emojiText,
                        FontSize = 24,
                        HorizontalAlignment = HorizontalAlignment.Center,
                        VerticalAlignment = VerticalAlignment.Center
                    },
                    Width = 36, // Larger buttons for better click targets
                    Height = 36, // Larger buttons for better click targets
                    Padding = new Thickness(0), // Remove default padding
                    Style = (Style)FindResource("ToolbarButtonStyle")
                };
                // Every button shares one handler, which works out the chosen emoji from the
                // sender's content instead of from a captured variable.
                emojiButton.Click += EmojiButton_Click;
                // WrapPanel lays the fixed 36 by 36 buttons out left to right and wraps them to
                // the next row at the panel's width.
                EmojiWrapPanel.Children.Add(emojiButton);
            }
        }

        /// <summary>
        /// Ends the dialog with a selection. It reads the emoji from the clicked button's own
        /// content, so it works the same for a filtered grid and for the full one.
        /// </summary>
        private void EmojiButton_Click(object sender, RoutedEventArgs e)
        {
            // The cast holds because this handler is attached only to buttons made in
            // PopulateEmojis.
            Button button = (Button)sender;
            // Access the Emoji.Wpf.TextBlock within the button's Content
            Emoji.Wpf.TextBlock emojiTextBlock = (Emoji.Wpf.TextBlock)button.Content;
            // The text is copied exactly as it was in the table, so it matches the stored emoji
            // string without any change.
            SelectedEmoji = emojiTextBlock.Text;
            // Setting DialogResult on a window opened with ShowDialog makes ShowDialog return true
            // to the caller. On a window opened with Show, WPF throws InvalidOperationException
            // here instead.
            DialogResult = true;
            // Closes the dialog so control goes back to the caller, which can then read
            // SelectedEmoji.
            Close();
        }

        /// <summary>
        /// Runs on every edit to the search box and rebuilds the grid each time, either with all
        /// entries or with only the matching ones.
        /// </summary>
        private void SearchTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The query is lowercased but not trimmed. " cat" with a leading space is kept as is,
            // and it matches only keywords that have a space right before "cat". ToLower uses the
            // current culture, and the keywords are lowercased the same way, so both sides of the
            // comparison stay consistent.
            string searchText = SearchTextBox.Text.ToLower();

            // A query of only spaces counts as empty here and brings back the full grid instead of
            // searching for spaces.
            if (string.IsNullOrWhiteSpace(searchText))
            {
                // If search text is empty, display all original emojis
                PopulateEmojis(AllEmojis.Select(e => e.Emoji).ToList());
            }
            else
            {
                // Filter emojis based on their keywords
                List<string> filteredEmojis = AllEmojis
                    .Where(emojiTuple =>
                        emojiTuple.Keywords.Any(keyword => keyword.ToLower().Contains(searchText))
                    )
                    .Select(emojiTuple => emojiTuple.Emoji)
                    .ToList();

                // The matching is a substring test, not a whole-word test, and an entry is kept if
                // any one of its keywords matches. For example, "joy" keeps the entry with "joy",
                // the one with "tears of joy", the one with "happiness","joy" and the one whose
                // phrase contains "tears of joy", all in table order. "pino" matches "Pinocchio"
                // after lowercasing in two entries, so two lying-face buttons appear. A query that
                // matches nothing leaves the grid empty.
                PopulateEmojis(filteredEmojis);
            }
        }

        // Enter closes the picker without a selection
        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Only Enter is handled here. Every other key goes straight to the base handler.
            if (e.Key == Key.Enter)
            {
                // A false result tells the ShowDialog caller that nothing was picked.
                // SelectedEmoji stays null here because Enter never sets it.
                DialogResult = false;
                Close();
            }
            // The base handler still runs after Close for Enter, and for every other key it is the
            // only handling the key gets here.
            base.OnKeyDown(e);
        }
    }
}
