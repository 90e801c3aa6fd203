public enum PlayerType { MASTER, CLIENT }
