-- Tables of the backend stand-in: one per request, each row tagged with its owner. Dates are text
-- (yyyy-MM-dd HH:mm:ss), as they travel.
CREATE TABLE sc (id INTEGER, owner TEXT, dt TEXT, amount REAL);
CREATE TABLE rooms (id INTEGER, owner TEXT, name TEXT, shortname TEXT, postaladdress TEXT);
CREATE TABLE users (id INTEGER, owner TEXT, firstname TEXT, lastname TEXT, titre TEXT, nationalite TEXT, numss TEXT, numcongesspectacle TEXT, datenaissance TEXT, lieunaissance TEXT, postaladd TEXT);
CREATE TABLE shows (id INTEGER, owner TEXT, showname TEXT, room INTEGER, dt TEXT, internalid TEXT, prices TEXT, tva TEXT, capacity TEXT, peoples TEXT, dauteur REAL, frais REAL, astpcnv REAL);
CREATE TABLE reserves (id INTEGER, owner TEXT, showid INTEGER, date TEXT, types TEXT, printed TEXT, refunded TEXT, tpayd TEXT);
CREATE TABLE pms (id INTEGER, owner TEXT, title TEXT, fixedvalue REAL);
CREATE TABLE transactions (id INTEGER, owner TEXT, timestamp TEXT, ht REAL, ttva REAL, tva REAL, ttc REAL, mp TEXT, spectacle TEXT, reason TEXT);
