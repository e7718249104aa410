-- Demo data of two owners, demo and autre, for the backend stand-in.
INSERT INTO sc VALUES
 (1, 'demo', '2026-12-04 23:00:00', 61), (2, 'demo', '2026-12-05 23:00:00', 58), (3, 'autre', '2026-12-06 23:00:00', 40);
INSERT INTO rooms VALUES
 (1, 'demo', 'Grande salle', 'GS', '12 rue des Lilas, 75020 Paris'),
 (2, 'demo', 'Salle du Marché', 'MAR', '3 place du Marché, 69002 Lyon'),
 (3, 'autre', 'Salle municipale', 'SM', '1 avenue de la Gare, 33000 Bordeaux');
INSERT INTO users VALUES
 (1, 'demo', 'Jeanne', 'Martin', 'Madame', 'française', '2850369123456', 'CS123456', '1985-03-12 00:00:00', 'Lyon', '8 rue Victor Hugo, 69002 Lyon'),
 (2, 'demo', 'Paul', 'Durand', 'Monsieur', 'française', '1780644109876', 'CS654321', '1978-06-20 00:00:00', 'Nantes', '15 boulevard Voltaire, 75011 Paris'),
 (3, 'demo', 'Lucie', 'Bernard', 'Madame', 'belge', '', '', '', 'Liège', '4 rue de la Paix, 75002 Paris'),
 (4, 'demo', 'Marc', 'Petit', 'Monsieur', 'française', '1650175012345', '', '1965-01-05 00:00:00', 'Paris', '2 rue Lepic, 75018 Paris'),
 (5, 'autre', 'Hélène', 'Roux', 'Madame', 'française', '2900133012345', 'CS111111', '1990-05-02 00:00:00', 'Bordeaux', '9 cours Victor Hugo, 33000 Bordeaux');
INSERT INTO shows VALUES
 (1, 'demo', 'Cyrano de Bergerac', 1, '2026-12-04 20:30:00', 'CYR-01', 'Plein tarif:25:0:0;Réduit:15:0:0;Balcon:18:1:0;Programme:5:-1:1', '5.5;20', 'Orchestre:200;Balcon:80', '1:2:120:Comédien:0;2:6:90:Régisseur:0;4:0:10:Auteur:0', 10.5, 150, 3.5),
 (2, 'demo', 'Cyrano de Bergerac', 1, '2026-12-05 20:30:00', 'CYR-02', 'Plein tarif:25:0:0;Réduit:15:0:0;Balcon:18:1:0;Programme:5:-1:1', '5.5;20', 'Orchestre:200;Balcon:80', '1:2:120:Comédien:0;3:2:120:Comédien:0;2:6:90:Régisseur:0', 10.5, 150, 3.5),
 (3, 'demo', 'Le Misanthrope', 2, '2026-12-08 19:00:00', 'MIS-01', 'Plein tarif:20:0:0;Réduit:12:0:0', '5.5', 'Salle:120', '3:2:120:Comédien:0;2:7:60:Régisseur:0;1:1:300:Comédien:0', 0, 0, 3.5),
 (4, 'demo', 'Le Misanthrope', 2, '2026-12-12 15:00:00', 'MIS-02', 'Plein tarif:20:0:0;Réduit:12:0:0', '5.5', 'Salle:120', '3:2:120:Comédien:0;2:6:90:Régisseur:0;1:5:15:Comédien:0', 0, 0, 3.5),
 (5, 'autre', 'Les Fourberies de Scapin', 3, '2026-12-06 20:00:00', 'FOU-01', 'Plein tarif:22:0:0', '5.5', 'Salle:300', '5:2:120:Comédien:0', 0, 0, 0);
INSERT INTO reserves VALUES
 (1, 'demo', 1, '2026-11-20 10:00:00', '2;1;0;1', '2;1;0;1', '', '70$2$2026-11-20 10:00:00$Anne'),
 (2, 'demo', 1, '2026-12-04 19:45:00', '1;0;2;0', '', '', '30$3$2026-12-04 19:45:00$Anne;31$1$2026-12-04 19:45:00$Anne'),
 (3, 'demo', 2, '2026-12-02 14:00:00', '3;0;0;0', '3;0;0;0', '1;0;0;0', '50$2$2026-12-02 14:00:00$Luc'),
 (4, 'demo', 2, '2026-12-05 20:00:00', '0;2;1;2', '0;2;1;0', '', '15$3$2026-12-05 20:00:00$Anne;43$1$2026-12-05 20:00:00$Anne'),
 (5, 'demo', 3, '2026-12-07 11:00:00', '4;2', '', '', '104$2$2026-12-07 11:00:00$Luc'),
 (6, 'demo', 4, '2026-12-11 16:00:00', '2;1', '2;1', '', '52$1$2026-12-11 16:00:00$Luc'),
 (7, 'autre', 5, '2026-12-06 18:00:00', '2', '', '', '44$4$2026-12-06 18:00:00$Eva');
INSERT INTO pms VALUES
 (1, 'demo', 'Espèces', 0), (2, 'demo', 'Carte bancaire', 0), (3, 'demo', 'Chèque culture', 15), (4, 'autre', 'Espèces', 0);
INSERT INTO transactions VALUES
 (1, 'demo', '2026-12-02 14:30:00', -23.7, 5.5, -1.3, -25, 'Carte bancaire', 'Cyrano de Bergerac', 'Remboursement'),
 (2, 'demo', '2026-12-04 19:45:00', 28.44, 5.5, 1.56, 30, 'Chèque culture', 'Cyrano de Bergerac', 'Vente billets'),
 (3, 'demo', '2026-12-04 19:46:00', 29.38, 5.5, 1.62, 31, 'Espèces', 'Cyrano de Bergerac', 'Vente billets'),
 (4, 'autre', '2026-12-06 18:00:00', 41.71, 5.5, 2.29, 44, 'Espèces', 'Les Fourberies de Scapin', 'Vente billets');
