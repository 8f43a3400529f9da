CREATE TABLE actWay (
	acwYear INT NOT NULL,
	acwNo INT NOT NULL
);
